/*
 * Attribute for methods, fields and parameters that carries a Type given at construction and an
 * optional settable Name.
 */
using System;

namespace Sellaro.GraphQL.Query
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class GraphQLAttribute:Attribute
    {
        public GraphQLAttribute(Type type)
        {
            Type = type;
        }

        public string Name { get; set; }
        public Type Type { get; }
    }
}
