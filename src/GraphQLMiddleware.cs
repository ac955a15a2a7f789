/*
 * Serves GraphQL over HTTP: a POST whose path falls under the configured path is handled here, and
 * any other request goes on to the next middleware. The body is read as JSON into GraphQLRequest
 * with Newtonsoft, and its variables are converted to Inputs through the registered serializer.
 * The document executer then runs the query against the schema that ASP.NET Core injects into
 * Invoke. The result is written back as JSON, with status 400 when it carries any error and 200
 * otherwise.
 */
using GraphQL;
using GraphQL.DataLoader;
using GraphQL.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Sellaro.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Sellaro.GraphQL
{
    public class GraphQLMiddleware<TSchema>
       where TSchema : ISchema
    {
        private readonly RequestDelegate _next;
        /// <summary>
        /// Read through CurrentValue on every request, so a changed path takes effect without
        /// rebuilding the middleware.
        /// </summary>
        private readonly IOptionsMonitor<GraphQLSettings<TSchema>> _settings;
        private readonly IDocumentExecuter _executer;
        private readonly IGraphQLSerializer _writer;

        public GraphQLMiddleware(
            RequestDelegate next,
          IOptionsMonitor<GraphQLSettings<TSchema>> settings,
            IDocumentExecuter executer,
            IGraphQLSerializer writer)
        {
            _next = next;
            _settings = settings;
            _executer = executer;
            _writer = writer;
        }

        public async Task Invoke(HttpContext context, TSchema schema)
        {
            if (!IsGraphQLRequest(context))
            {
                await _next(context);
                return;
            }

            await ExecuteAsync(context, schema);
        }

        private bool IsGraphQLRequest(HttpContext context)
        {
            // StartsWithSegments matches whole segments: with the default path, "/api/graphql/x"
            // matches but "/api/graphqlx" does not.
            return context.Request.Path.StartsWithSegments(_settings.CurrentValue.Path)
                && string.Equals(context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase);
        }

        private async Task ExecuteAsync(HttpContext context, ISchema schema)
        {
            // The body is read synchronously below, which ASP.NET Core refuses unless allowed.
            context.Features.Get<IHttpBodyControlFeature>()?.AllowSynchronousIO = true;
            var request = Deserialize<GraphQLRequest>(context.Request.Body);

            var result = await _executer.ExecuteAsync(s =>
            {
                s.Schema = schema;
                s.Query = request.Query;
                s.OperationName = request.OperationName;
                // Variables go through the serializer because the executer takes Inputs rather
                // than the Newtonsoft JObject.
                s.Variables = _writer.ReadNode<Inputs>(request.Variables);
                s.ValidationRules = global::GraphQL.Validation.DocumentValidator.CoreRules;
                // The listener comes from request services with GetRequiredService, so it must be
                // registered, as AddGraphQL does, or this throws.
                s.Listeners.Add(context.RequestServices.GetRequiredService<DataLoaderDocumentListener>());
            });

            await WriteResponseAsync(context, result);
        }

        private async Task WriteResponseAsync(HttpContext context, ExecutionResult result)
        {
            context.Response.ContentType = "application/json";
            // Any error, including one raised while resolving a single field, makes the whole
            // response a 400 even when partial data is present.
            context.Response.StatusCode = result.Errors?.Any() == true
                ? StatusCodes.Status400BadRequest
                : StatusCodes.Status200OK;

            await _writer.WriteAsync(context.Response.Body, result).AnyContext();
        }

        public static T Deserialize<T>(Stream s)
        {
            // Disposing the StreamReader also disposes the request body stream, so the body can be
            // read only once.
            using (StreamReader reader = new StreamReader(s))
            using (JsonTextReader jsonReader = new JsonTextReader(reader))
                return new JsonSerializer().Deserialize<T>(jsonReader);
        }
    }

    public class GraphQLRequest
    {
        public string OperationName { get; set; }
        public string Query { get; set; }
        public JObject Variables { get; set; }
    }
}
