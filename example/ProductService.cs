/*
 * Keeps products in an in-memory list and exposes three methods as query fields: add a product,
 * fetch one by id, and list them filtered by name.
 */
using System.Collections.Generic;
using System.Linq;
using Sellaro.GraphQL.Query;

namespace Sellaro.GraphQL.Example
{
    public class ProductService
    {
        private readonly List<Product> _products = new List<Product>();

        [GraphQL(typeof(ResultGraphObjectType<Product>))]
        public Product AddProduct(NewProduct product)
        {
            lock (_products)
            {
                // Ids follow the list count, so the first product gets 1, and the lock stops two
                // adds from taking the same id.
                var added = new Product { Id = _products.Count + 1, Name = product.Name, Price = product.Price, Color = product.Color };
                _products.Add(added);
                return added;
            }
        }

        [GraphQL(typeof(ResultGraphObjectType<Product>))]
        public Product Product(int id)
        {
            return _products.FirstOrDefault(x => x.Id == id);
        }

        [GraphQLQuery(typeof(ResultGraphObjectType<Product>))]
        public IQueryable<Product> Products(string name = null)
        {
            // A null name lists every product, and the queryable result is what lets callers
            // count, page and sort.
            return _products.Where(x => name == null || x.Name.Contains(name)).AsQueryable();
        }
    }
}
