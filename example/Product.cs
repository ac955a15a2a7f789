/*
 * Models the example's data: Product is what the queries return, NewProduct is the input for
 * adding one, and Color is the enumeration both of them use.
 */
using System.ComponentModel.DataAnnotations;

namespace Sellaro.GraphQL.Example
{
    public enum Color
    {
        Red = 1,
        Green = 2,
        Blue = 3
    }

    public class Product
    {
        public int Id { get; set; }
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Besides the decimal, the price is served as a string in this format, for example "3.00
        /// EUR".
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:0.00} EUR")]
        public decimal Price { get; set; }
        public Color Color { get; set; }
    }

    public class NewProduct
    {
        [Required]
        public string Name { get; set; }
        public decimal Price { get; set; }
        public Color Color { get; set; }
    }
}
