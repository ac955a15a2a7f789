/*
 * Pages and sorts the queryable that the method returns. Without pageInfo, the whole query is
 * materialized. With pageInfo, each sort string is first checked against TResult's public
 * properties and then applied through Dynamic LINQ, and Skip and Take pick the page. A result that
 * isn't an IQueryable<TResult> is returned as it came.
 */
using GraphQL;
using GraphQL.Resolvers;
using GraphQL.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace Sellaro.GraphQL.Query
{
    public class ToPagedFieldResolver<TResult> : MethodCallFieldResolver
    {
        public ToPagedFieldResolver(IHttpContextAccessor httpContextAccessor, MethodInfo methodInfo, ILoggerFactory loggerFactory) : base(httpContextAccessor, methodInfo, loggerFactory)
        {
        }

        public override object Resolve(IResolveFieldContext context)
        {
            var result = base.Resolve(context);

            if (result is IQueryable<TResult> queryable)
            {

                var pageInfo = context.GetArgument<PageInfo>("pageInfo");

                if (pageInfo == null)
                {
                    // With no pageInfo argument, every item is loaded.
                    return queryable.ToList();
                }

                if (pageInfo.Sorts != null)
                {
                    IOrderedQueryable<TResult> ordered = null;
                    foreach (var item in pageInfo.Sorts)
                    {
                        if (!IsPropertySort(item))
                        {
                            // Strings are checked before Dynamic LINQ sees them, so only property
                            // paths with an optional direction reach OrderBy.
                            throw new ArgumentException("Invalid sort expression: " + item, nameof(PageInfo.Sorts));
                        }
                        // The first entry starts the ordering and later ones refine it: ["name",
                        // "price desc"] becomes OrderBy("name").ThenBy("price desc").
                        queryable = ordered = ordered == null ? queryable.OrderBy(item) : ordered.ThenBy(item);
                    }
                }

                // PageIndex is one-based: PageIndex 3 with PageSize 10 skips 20 items and takes
                // items 21 to 30.
                return queryable.Skip((pageInfo.PageIndex - 1) * pageInfo.PageSize).Take(pageInfo.PageSize).ToList();
            }

            return result;
        }

        private static bool IsPropertySort(string sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
            {
                return false;
            }

            // One entry may hold several comma-separated orderings, and each part must be a
            // property path, optionally followed by a direction word.
            foreach (var part in sort.Split(','))
            {
                var tokens = part.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0 || tokens.Length > 2)
                {
                    return false;
                }

                if (tokens.Length == 2
                    && !new[] { "asc", "ascending", "desc", "descending" }.Contains(tokens[1], StringComparer.OrdinalIgnoreCase))
                {
                    return false;
                }

                var type = typeof(TResult);
                // Nested paths walk property types case-insensitively: "address.city" needs a
                // public Address property whose type has a City property.
                foreach (var name in tokens[0].Split('.'))
                {
                    var property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (property == null)
                    {
                        return false;
                    }
                    type = property.PropertyType;
                }
            }

            return true;
        }
    }
}
