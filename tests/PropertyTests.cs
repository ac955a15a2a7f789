/*
 * Checks how the builder turns a class's public properties into fields on an object type, and that
 * a formatted property is served as a string. In the first test a field already on the type keeps
 * its type, while the excluded Secret and the get-only Total are left out. Each property with a
 * display format gets a companion field with the suffix _fmt.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using GraphQL.Types;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Sellaro.GraphQL.Example;
using Sellaro.GraphQL.Utility;
using Sysato.ValueFormatters;
using Xunit;

namespace Sellaro.GraphQL.Tests
{
    public class PropertyTests
    {
        [Fact]
        public void PropertiesBecomeFields()
        {
            var builder = new ObjectGraphTypeBuilder(new ServiceCollection().BuildServiceProvider(), new ValueFormatterFactory(), NullLoggerFactory.Instance);
            var target = new ObjectGraphType<Item>();
            // Code is added first as an Int field, and the builder is expected to keep it rather
            // than replace it with a String field.
            target.Field<IntGraphType>("Code");

            builder.BuildProperties(target, new FieldsContext { ExcludedProperties = new[] { "Secret" } });

            // Fields follow the declaration order, and Price_fmt comes straight after Price.
            Assert.Equal(new[] { "Code", "Name", "Note", "Price", "Price_fmt", "Color" }, target.Fields.Select(x => x.Name));
            Assert.Equal(typeof(IntGraphType), target.GetField("Code").Type);
            // Required makes Name non-null, while the plain string Note stays nullable. Value
            // types such as decimal and Color come out non-null.
            Assert.Equal(typeof(NonNullGraphType<StringGraphType>), target.GetField("Name").Type);
            Assert.Equal(typeof(StringGraphType), target.GetField("Note").Type);
            Assert.Equal(typeof(NonNullGraphType<DecimalGraphType>), target.GetField("Price").Type);
            Assert.Equal(typeof(StringGraphType), target.GetField("Price_fmt").Type);
            Assert.Equal(typeof(NonNullGraphType<SellaroEnumerationGraphType<Color>>), target.GetField("Color").Type);
        }

        [Fact]
        public async Task FormattedPropertyIsServedAsAString()
        {
            using var factory = new WebApplicationFactory<Program>();
            var added = await factory.CreateClient().AddProductAsync("Chair", 3m);

            // Product.Price carries the format "{0:0.00} EUR", so 3 is served as "3.00 EUR" under
            // price_fmt.
            Assert.Equal("3.00 EUR", (string)added["price_fmt"]);
        }

        public class Item
        {
            public string Code { get; set; }
            [Required]
            public string Name { get; set; }
            public string Note { get; set; }
            public string Secret { get; set; }
            [DisplayFormat(DataFormatString = "{0:0.0}")]
            public decimal Price { get; set; }
            public int Total => 1;
            public Color Color { get; set; }
        }
    }
}
