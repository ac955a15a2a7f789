/*
 * Checks the fields built for a queryable method: a count, a list that takes page and sort
 * options, and the method's own arguments, which filter both. Each test starts a fresh app and
 * adds three products, so their ids and order are known.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Sellaro.GraphQL.Tests
{
    public class QueryableTests
    {
        /// <summary>
        /// Adds Chair at 12.5, Table at 99 and Chest at 40, in that order. The expected names below
        /// rest on these prices.
        /// </summary>
        private static async Task<HttpClient> ClientWithProductsAsync(WebApplicationFactory<Program> factory)
        {
            var client = factory.CreateClient();
            await client.AddProductAsync("Chair", 12.5m);
            await client.AddProductAsync("Table", 99m);
            await client.AddProductAsync("Chest", 40m);
            return client;
        }

        [Fact]
        public async Task ListPagesAndSortsAndTheFieldArgumentsFilterListAndCount()
        {
            using var factory = new WebApplicationFactory<Program>();
            var client = await ClientWithProductsAsync(factory);

            var (_, body) = await client.PostAsync(@"{
                all: products { count list { name } }
                page: products { list(pageInfo: {pageIndex: 2, pageSize: 1, sorts: [""price desc""]}) { name } }
                sorted: products { list(pageInfo: {pageIndex: 1, pageSize: 3, sorts: [""price desc"", ""name""]}) { name } }
                filtered: products(name: ""Ch"") { count list { name } } }");

            var data = body["data"];
            Assert.Equal(3, (int)data["all"]["count"]);
            Assert.Equal(new[] { "Chair", "Table", "Chest" }, data["all"]["list"].Select(x => (string)x["name"]));
            // By price descending the order is Table, Chest, Chair. With one product per page,
            // page index 2 gives Chest, so page indexes start at 1.
            Assert.Equal(new[] { "Chest" }, data["page"]["list"].Select(x => (string)x["name"]));
            // The three prices all differ, so the second sort key, name, does not change this
            // order.
            Assert.Equal(new[] { "Table", "Chest", "Chair" }, data["sorted"]["list"].Select(x => (string)x["name"]));
            Assert.Equal(2, (int)data["filtered"]["count"]);
            // "Ch" matches Chair and Chest but not Table, and unsorted they keep the order they
            // were added in.
            Assert.Equal(new[] { "Chair", "Chest" }, data["filtered"]["list"].Select(x => (string)x["name"]));
        }

        /// <summary>
        /// One sort names an unknown property, and the other has a third word after the direction.
        /// Both are expected to fail with status 400 and the error code ARGUMENT.
        /// </summary>
        [Theory]
        [InlineData("weight")]
        [InlineData("name desc first")]
        public async Task InvalidSortIsRefused(string sort)
        {
            using var factory = new WebApplicationFactory<Program>();
            var client = await ClientWithProductsAsync(factory);

            var (status, body) = await client.PostAsync(
                "query($sort: String) { products { list(pageInfo: {pageIndex: 1, pageSize: 2, sorts: [$sort]}) { name } } }", new { sort });

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("ARGUMENT", (string)body["errors"][0]["extensions"]["code"]);
        }
    }
}
