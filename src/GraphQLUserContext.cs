/*
 * Holds a ClaimsPrincipal in its settable User property and nothing else.
 */
using GraphQL.Instrumentation;
using System.Security.Claims;
using System.Security.Principal;

namespace Sellaro.GraphQL
{
    public class GraphQLUserContext 
    {
        public ClaimsPrincipal User { get; set; }
    }
}
