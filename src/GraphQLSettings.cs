/*
 * Per-schema options; the middleware serves POST requests under Path, which defaults to
 * "/api/graphql".
 */
using GraphQL.Types;
using Microsoft.AspNetCore.Http;

namespace Sellaro.GraphQL
{
    public class GraphQLSettings<TSchema>
    {
        public PathString Path { get; set; } = "/api/graphql";
    }
}
