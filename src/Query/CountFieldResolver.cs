/*
 * Turns the value the method returns into a count: an IQueryable<TResult> is counted with
 * LongCount, and any other value is returned unchanged.
 */
using GraphQL;
using GraphQL.Resolvers;
using GraphQL.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Reflection;

namespace Sellaro.GraphQL.Query
{
    public class CountFieldResolver<TResult> : MethodCallFieldResolver
    {
        public CountFieldResolver(IHttpContextAccessor httpContextAccessor, MethodInfo methodInfo, ILoggerFactory loggerFactory) : base(httpContextAccessor, methodInfo, loggerFactory)
        {
        }

        public override object Resolve(IResolveFieldContext context)
        {
            var result = base.Resolve(context);

            if (result is IQueryable<TResult> queryable)
            {
                // LongCount runs through the query provider, so the count is computed by the query
                // rather than by loading the items.
                return queryable.LongCount();
            }

            return result;
        }
    }
}
