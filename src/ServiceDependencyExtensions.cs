/*
 * Registers what the middleware and schema need, all as singletons: the per-schema settings from
 * the configure callback, a document executer, a Newtonsoft-based serializer, DataLoader support
 * and one shared ObjectGraphTypeBuilder. The schema itself is built once from the root provider.
 */
using GraphQL;
using GraphQL.DataLoader;
using GraphQL.MicrosoftDI;
using GraphQL.NewtonsoftJson;
using GraphQL.Types;
using GraphQL.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Sellaro.GraphQL.Utility;
using System;

namespace Sellaro.GraphQL
{
    public static class ServiceDependencyExtensions
    {
        public static IServiceCollection AddGraphQL<TSchema>(this IServiceCollection  services, Action<GraphQLSettings<TSchema>> configure)
          where TSchema : class, ISchema
        {
            services.Configure<GraphQLSettings<TSchema>>(configure);
            services.AddSingleton<IDocumentExecuter, DocumentExecuter>();
            services.AddSingleton<IGraphQLSerializer, GraphQLSerializer>();
            services.AddSingleton<IDataLoaderContextAccessor, DataLoaderContextAccessor>();
            // The middleware resolves this listener on each request with GetRequiredService, so
            // leaving out this registration makes every GraphQL request fail.
            services.AddSingleton<DataLoaderDocumentListener>();
            services.AddSingleton<ObjectGraphTypeBuilder>();
            // Every graph type is created through the services, so that the ones that ask for an
            // ObjectGraphTypeBuilder get it.
            services.AddSingleton(s => ActivatorUtilities.CreateInstance<TSchema>(new SelfActivatingServiceProvider(s)));

            return services;
        }
    }
}
