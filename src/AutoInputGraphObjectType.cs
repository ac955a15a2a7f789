/*
 * Defines a GraphQL input type named after the CLR type T, whose fields are filled in by
 * ObjectGraphTypeBuilder.BuildProperties for T.
 */
using GraphQL.Types;
using GraphQL.Utilities;
using Sellaro.GraphQL.Utility;
using Newtonsoft.Json;

namespace Sellaro.GraphQL
{
    public class AutoInputGraphObjectType<T> : InputObjectGraphType<T>
    {
        public AutoInputGraphObjectType(ObjectGraphTypeBuilder objectGraphTypeBuilder)
        {
            Name = typeof(T).Name;
            objectGraphTypeBuilder.BuildProperties<T>(this);
        }
    }
}
