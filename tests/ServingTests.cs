/*
 * Checks how the example app serves GraphQL over HTTP. A valid query posted to the set path
 * answers 200 with its data, and a query with errors answers 400 with an errors list. Requests to
 * another path or with another method are not handled.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Sellaro.GraphQL.Example;
using Xunit;

namespace Sellaro.GraphQL.Tests
{
    public class ServingTests
    {
        [Fact]
        public async Task PostOfAQueryAnswers200WithItsData()
        {
            using var factory = new WebApplicationFactory<Program>();
            var (status, body) = await factory.CreateClient().PostAsync("{ product(id: 1) { id } }");

            Assert.Equal(HttpStatusCode.OK, status);
            // The app starts empty, so product 1 is not found and the field is null, yet the
            // status is still 200.
            Assert.Equal("{\"product\":null}", body["data"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public async Task QueryWithAnErrorAnswers400WithErrors()
        {
            using var factory = new WebApplicationFactory<Program>();
            var (status, body) = await factory.CreateClient().PostAsync("{ nothing }");

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.NotEmpty(body["errors"]);
        }

        [Fact]
        public async Task OnlyPostsToTheSetPathAreServed()
        {
            // The test expects this path, set in the test's host setup, to take the place of
            // /api/graphql from Program.
            using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.ConfigureServices(
                services => services.Configure<GraphQLSettings<AppSchema>>(settings => settings.Path = "/graph")));
            var client = factory.CreateClient();

            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("{ product(id: 1) { id } }", path: "/graph")).Status);
            // The other requests go on to the next middleware, and the example has none.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/api/graphql", new StringContent("{}"))).StatusCode);
            // A GET carrying the query in the query string also gets 404, even on the set path.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/graph?query={product(id:1){id}}")).StatusCode);
        }
    }
}
