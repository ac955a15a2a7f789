/*
 * Checks how Color crosses the GraphQL boundary. As a literal it takes the upper-case member name,
 * and through a variable it takes the number. On output it gives the member name.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Sellaro.GraphQL.Example;
using Sellaro.GraphQL.Utility;
using Xunit;

namespace Sellaro.GraphQL.Tests
{
    public class EnumTests
    {
        [Fact]
        public async Task EnumInputTakesTheNameAndThroughVariablesTheNumber()
        {
            using var factory = new WebApplicationFactory<Program>();
            var client = factory.CreateClient();

            var byName = await client.AddProductAsync("Chair", 1m, "BLUE");
            // The variable holds 2, which is Green in Color, so the reply reads GREEN.
            var (_, body) = await client.PostAsync(
                "query($color: Color!) { addProduct(product: {name: \"Lamp\", price: 3, color: $color}) { color } }", new { color = 2 });

            Assert.Equal("BLUE", (string)byName["color"]);
            Assert.Equal("GREEN", (string)body["data"]["addProduct"]["color"]);
        }

        [Fact]
        public void SerializeMapsANumberToTheMemberName()
        {
            var type = new SellaroEnumerationGraphType<Color>();

            // The raw number and the enum value are both expected to serialize to the same name.
            Assert.Equal("GREEN", type.Serialize(2));
            Assert.Equal("GREEN", type.Serialize(Color.Green));
        }
    }
}
