/*
 * Attribute for methods, fields and parameters that carries an item Type given at construction and
 * an optional settable Name.
 */
using System;

namespace Sellaro.GraphQL.Query
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class GraphQLQueryAttribute : Attribute
    {
        public GraphQLQueryAttribute(Type itemType)
        {
            ItemType = itemType;
        }

        public string Name { get; set; }
        public Type ItemType { get; }
    }
}
