/*
 * Builds the schema's root query type by turning the methods of ProductService into fields through
 * the builder, passing the HTTP context accessor along.
 */
using System;
using GraphQL.Types;
using Microsoft.AspNetCore.Http;
using Sellaro.GraphQL.Utility;

namespace Sellaro.GraphQL.Example
{
    public class AppSchema : Schema
    {
        public AppSchema(IServiceProvider services, ObjectGraphTypeBuilder builder, IHttpContextAccessor accessor) : base(services)
        {
            var query = new ObjectGraphType();
            builder.BuildMethods(query, typeof(ProductService), accessor);
            Query = query;
        }
    }
}
