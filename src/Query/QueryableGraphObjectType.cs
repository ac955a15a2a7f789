/*
 * Builds an object type, named after the method, that exposes the method's queryable result
 * through two fields. The list field takes an optional pageInfo input and returns a page of items
 * typed as TGraphType. The count field returns the number of items. Each field's resolver calls
 * the method again on its own.
 */
using GraphQL.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Sellaro.GraphQL.Utility;
using System;
using System.Reflection;

namespace Sellaro.GraphQL.Query
{
    public class QueryableGraphObjectType<TEntity, TGraphType> : ObjectGraphType<object>
    {
        private readonly MethodInfo _methodInfo;

        public QueryableGraphObjectType(IHttpContextAccessor httpContextAccessor, MethodInfo methodInfo, ILoggerFactory loggerFactory)
        {
            _methodInfo = methodInfo;

            Name = _methodInfo.Name ?? "";

            AddField(new FieldType
            {
                Type = typeof(ListGraphType<>).MakeGenericType(typeof(TGraphType)),
                Name = "list",
                Arguments = new QueryArguments
                {
                    new QueryArgument(typeof(AutoInputGraphObjectType<PageInfo>)) { Name = "pageInfo" },
                },
                Resolver = new ToPagedFieldResolver<TEntity>(httpContextAccessor, _methodInfo, loggerFactory)
            });

            // ULongGraphType carries the long that CountFieldResolver returns for a queryable;
            // this call is separate from the one made for list.
            AddField(new FieldType
            {
                Type = typeof(ULongGraphType),
                Name = "count",
                Resolver = new CountFieldResolver<TEntity>(httpContextAccessor, _methodInfo, loggerFactory)
            });
        }
    }
}
