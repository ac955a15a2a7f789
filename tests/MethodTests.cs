/*
 * Checks how the builder turns a service's methods into query fields. A full app runs methods with
 * scalar and input-object arguments, and a small app built in the test shows how optional
 * parameters become arguments. Services whose methods lack the matching attribute are refused
 * while the fields are built. The nested classes are the services and schema these tests use.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GraphQL.Types;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Sellaro.GraphQL.Example;
using Sellaro.GraphQL.Query;
using Sellaro.GraphQL.Utility;
using Sysato.ValueFormatters;
using Xunit;

namespace Sellaro.GraphQL.Tests
{
    public class MethodTests
    {
        [Fact]
        public async Task MethodsRunOnTheServiceWithScalarAndInputObjectArguments()
        {
            using var factory = new WebApplicationFactory<Program>();
            var client = factory.CreateClient();

            var added = await client.AddProductAsync("Chair", 12.5m, "GREEN");
            // The query also asks for __typename, which the test expects to be the service's class
            // name.
            var (_, body) = await client.PostAsync("{ __typename product(id: 1) { id name } }");

            Assert.Equal(1, (int)added["id"]);
            Assert.Equal("Chair", (string)body["data"]["product"]["name"]);
            Assert.Equal(nameof(ProductService), (string)body["data"]["__typename"]);
        }

        [Fact]
        public async Task OptionalScalarIsANullableArgumentAndOptionalInputObjectIsLeftOut()
        {
            // A separate app on a test server, so that its schema holds only the methods of
            // OptionalsService.
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddSingleton<OptionalsService>();
            builder.Services.AddSingleton<IValueFormatterFactory, ValueFormatterFactory>();
            builder.Services.AddGraphQL<OptionalsSchema>(settings => { });
            await using var app = builder.Build();
            app.UseGraphQL<OptionalsSchema>();
            await app.StartAsync();

            // Neither argument is given, so Greet gets its default null and Twice its default 21,
            // which doubles to 42.
            var (_, body) = await app.GetTestClient().PostAsync("{ greet twice }");

            Assert.Equal("hello nobody", (string)body["data"]["greet"]);
            Assert.Equal(42, (int)body["data"]["twice"]);
            var query = app.Services.GetRequiredService<OptionalsSchema>().Query;
            // A string parameter that defaults to null becomes a nullable String argument, not a
            // non-null one.
            Assert.Equal(typeof(StringGraphType), query.GetField("greet").Arguments.Find("name").Type);
            // Skipped takes an optional input-object parameter, and the test expects no field for
            // it at all.
            Assert.False(query.HasField("skipped"));
        }

        [Theory]
        [InlineData(typeof(Unmarked))]
        [InlineData(typeof(UnmarkedQueryable))]
        public void MethodWithoutItsAttributeIsRefused(Type serviceType)
        {
            // The builder is made directly with an empty service provider, because only the
            // building of fields is tested here.
            var builder = new ObjectGraphTypeBuilder(new ServiceCollection().BuildServiceProvider(), new ValueFormatterFactory(), NullLoggerFactory.Instance);

            Assert.Throws<SellaroValidationException>(() => builder.BuildMethods(new ObjectGraphType(), serviceType, new HttpContextAccessor()));
        }

        public class OptionalsService
        {
            [GraphQL(typeof(StringGraphType))]
            public string Greet(string name = null) => "hello " + (name ?? "nobody");

            [GraphQL(typeof(IntGraphType))]
            public int Twice(int value = 21) => value * 2;

            [GraphQL(typeof(StringGraphType))]
            public string Skipped(NewProduct product = null) => product?.Name;
        }

        public class OptionalsSchema : Schema
        {
            public OptionalsSchema(IServiceProvider services, ObjectGraphTypeBuilder builder, IHttpContextAccessor accessor) : base(services)
            {
                var query = new ObjectGraphType();
                builder.BuildMethods(query, typeof(OptionalsService), accessor);
                Query = query;
            }
        }

        public class Unmarked
        {
            /// <summary>
            /// The only method has no attribute, so building fields from this class is refused.
            /// </summary>
            public string Plain() => "";
        }

        public class UnmarkedQueryable
        {
            /// <summary>
            /// It returns IQueryable but carries the plain GraphQL attribute rather than
            /// GraphQLQuery, and that is why this service is refused.
            /// </summary>
            [GraphQL(typeof(StringGraphType))]
            public IQueryable<Product> Items() => Enumerable.Empty<Product>().AsQueryable();
        }
    }
}
