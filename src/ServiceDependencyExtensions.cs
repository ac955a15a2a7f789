using GraphQL;
using GraphQL.DataLoader;
using GraphQL.Http;
using GraphQL.Types;
using GraphQL.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Sellaro.GraphQL
{
    public static class ServiceDependencyExtensions
    {
        public static IServiceCollection AddGraphQL<TSchema>(this IServiceCollection  services, Action<GraphQLSettings<TSchema>> configure)
          where TSchema : class, ISchema
        {
            GraphTypeTypeRegistry.Register(typeof(Guid), typeof(StringGraphType));
            GraphTypeTypeRegistry.Register(typeof(byte[]),typeof(StringGraphType));

            services.Configure<GraphQLSettings<TSchema>>(configure);
            services.AddSingleton<IDocumentExecuter, DocumentExecuter>();
            services.AddSingleton<IDocumentWriter, DocumentWriter>();
            services.AddSingleton<IDataLoaderContextAccessor, DataLoaderContextAccessor>();
            services.AddSingleton<DataLoaderDocumentListener>();
            services.AddSingleton<TSchema>();

            services.AddSingleton<IDependencyResolver>(s => new FuncDependencyResolver(t => ActivatorUtilities.CreateInstance(s, t)));

            return services;
        }
    }
}
