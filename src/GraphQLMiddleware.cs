using GraphQL;
using GraphQL.DataLoader;
using GraphQL.Http;
using GraphQL.Types;
using Microsoft.AspNetCore.Http;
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
        private readonly IOptionsMonitor<GraphQLSettings<TSchema>> _settings;
        private readonly IDocumentExecuter _executer;
        private readonly IDocumentWriter _writer;

        public GraphQLMiddleware(
            RequestDelegate next,
          IOptionsMonitor<GraphQLSettings<TSchema>> settings,
            IDocumentExecuter executer,
            IDocumentWriter writer)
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
            return context.Request.Path.StartsWithSegments(_settings.CurrentValue.Path)
                && string.Equals(context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase);
        }

        private async Task ExecuteAsync(HttpContext context, ISchema schema)
        {
            var request = Deserialize<GraphQLRequest>(context.Request.Body);

            var result = await _executer.ExecuteAsync(s =>
            {
                s.Schema = schema;
                s.Query = request.Query;
                s.OperationName = request.OperationName;
                s.Inputs = request.Variables.ToInputs();
                s.ValidationRules = global::GraphQL.Validation.DocumentValidator.CoreRules();
                s.Listeners.Add(context.RequestServices.GetRequiredService<DataLoaderDocumentListener>());
            });

            await WriteResponseAsync(context, result);
        }

        private async Task WriteResponseAsync(HttpContext context, ExecutionResult result)
        {
            var json = await _writer.WriteAsync(result).AnyContext();

            context.Response.ContentType = "application/json";
            context.Response.StatusCode = result.Errors?.Any() == true
                ? 400
                : 200;

            await context.Response.Body.WriteAsync(json.Result.Array, json.Result.Offset, json.Result.Count);
        }

        public static T Deserialize<T>(Stream s)
        {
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
