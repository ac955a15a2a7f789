/*
 * Sets up the example web app, registers the product service and the value formatter factory as
 * singletons, and serves AppSchema over GraphQL at /api/graphql.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Sellaro.GraphQL;
using Sellaro.GraphQL.Example;
using Sysato.ValueFormatters;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpContextAccessor();
// A single instance keeps added products from one request to the next.
builder.Services.AddSingleton<ProductService>();
builder.Services.AddSingleton<IValueFormatterFactory, ValueFormatterFactory>();
builder.Services.AddGraphQL<AppSchema>(settings => settings.Path = "/api/graphql");

var app = builder.Build();
app.UseGraphQL<AppSchema>();
app.Run();
