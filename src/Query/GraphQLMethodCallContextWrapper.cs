/*
 * Wraps a lookup from type and key to a value; MethodCallFieldResolver asks it for a parameter
 * when the field source is this wrapper and the argument is null.
 */
using System;

namespace Sellaro.GraphQL.Query
{
    internal class GraphQLMethodCallContextWrapper
    {
        private readonly Func<Type, string, object> _argumentGetter;

        public object GetArgument(Type argumentType,string key)
        {
            return _argumentGetter(argumentType, key);
        }

        public GraphQLMethodCallContextWrapper(Func<Type, string, object> argumentGetter)
        {
            _argumentGetter = argumentGetter;
        }
    }
}
