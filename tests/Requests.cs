/*
 * Test helpers that POST GraphQL requests through an HttpClient and parse the JSON answer;
 * AddProductAsync builds an addProduct mutation on top of PostAsync and returns its result.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sellaro.GraphQL.Tests
{
    internal static class Requests
    {
        /// <summary>
        /// POSTs a GraphQL request and reads the answer as JSON.
        /// </summary>
        public static async Task<(HttpStatusCode Status, JObject Body)> PostAsync(this HttpClient client, string query, object variables = null, string path = "/api/graphql")
        {
            // The anonymous object serializes to a JSON object with query and variables keys,
            // where variables is written as null when none are given.
            var json = JsonConvert.SerializeObject(new { query, variables });
            var response = await client.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json"));
            // The body is parsed whatever the status code, so an answer that is not a JSON object
            // throws here.
            return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
        }

        /// <summary>
        /// Adds a product through the example's addProduct and gives its answer.
        /// </summary>
        public static async Task<JToken> AddProductAsync(this HttpClient client, string name, decimal price, string color = "RED")
        {
            // Color is pasted into the query text as a bare enum literal, while name and price
            // travel as variables; the status is discarded.
            var (_, body) = await client.PostAsync(
                "query($name: String!, $price: Decimal!) { addProduct(product: {name: $name, price: $price, color: " + color + "}) { id name price_fmt color } }",
                new { name, price });
            // An answer without data, as on an error, makes this indexing throw.
            return body["data"]["addProduct"];
        }
    }
}
