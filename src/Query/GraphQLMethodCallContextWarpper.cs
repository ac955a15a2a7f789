using System;

namespace Sellaro.GraphQL.Query
{
    internal class GraphQLMethodCallContextWarpper
    {
        private readonly Func<Type, string, object> _argumentGetter;

        public object GetArgument(Type argumentType,string key)
        {
            return _argumentGetter(argumentType, key);
        }

        public GraphQLMethodCallContextWarpper(Func<Type, string, object> argumentGetter)
        {
            _argumentGetter = argumentGetter;
        }
    }
}
