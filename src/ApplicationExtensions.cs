/*
 * Adds the GraphQL middleware for one schema type to the request pipeline and returns the same
 * builder so calls can be chained.
 */
using Microsoft.AspNetCore.Builder;

namespace Sellaro.GraphQL
{
    public static class ApplicationExtensions
    {
        public static IApplicationBuilder UseGraphQL<TSchema>(this IApplicationBuilder app) where TSchema : global::GraphQL.Types.ISchema
        {
            app.UseMiddleware<GraphQLMiddleware<TSchema>>();
            return app;
        }
    }
}
