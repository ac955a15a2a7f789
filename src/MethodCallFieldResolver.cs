/*
 * Resolves a GraphQL field by calling a reflected method on a service taken from the current
 * request's services. Each parameter is filled by name from the field arguments, then from a
 * GraphQLMethodCallContextWrapper source, then from the parameter default. Failures are logged
 * with the method name and rethrown. CountFieldResolver and ToPagedFieldResolver override Resolve
 * to post-process the returned value.
 */
using GraphQL;
using GraphQL.Resolvers;
using GraphQL.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sellaro.GraphQL.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Sellaro.GraphQL
{
    public class MethodCallFieldResolver : IFieldResolver
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly MethodInfo _methodInfo;
        private readonly ILogger _logger;

        public MethodCallFieldResolver(
            IHttpContextAccessor httpContextAccessor,
            MethodInfo methodInfo,
            ILoggerFactory loggerFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _methodInfo = methodInfo;
            _logger = loggerFactory.CreateLogger<MethodCallFieldResolver>();
        }

        public ValueTask<object> ResolveAsync(IResolveFieldContext context)
        {
            return new ValueTask<object>(Resolve(context));
        }

        public virtual object Resolve(IResolveFieldContext context)
        {
            try
            {
                // The instance comes from RequestServices, so this needs an active HttpContext and
                // a registration for the reflected type.
                var service = _httpContextAccessor.HttpContext.RequestServices.GetRequiredService(_methodInfo.ReflectedType);
                var parameterValues = new List<object>();
                var parameters = _methodInfo.GetParameters();
                foreach (var parameter in parameters)
                {
                    var value = GetArgument(context, parameter);

                    parameterValues.Add(value);
                }

                // Reflection wraps an exception thrown by the method in TargetInvocationException,
                // which is what gets logged and rethrown.
                return _methodInfo.Invoke(service, parameterValues.ToArray());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "fail to execute method " + _methodInfo.DeclaringType.Name + "::" + _methodInfo.Name);
                throw;
            }
        }

        private static object GetArgument(IResolveFieldContext context, ParameterInfo parameter)
        {
            // A null here can mean the argument is absent or was passed as null; both cases fall
            // through to the later sources.
            var value = context.GetArgument(parameter.ParameterType, parameter.Name, null);

            if (value != null)
            {
                return value;
            }

            // Example: for a parameter pageSize = 20 with no argument and no wrapper source, 20 is
            // used; without a default, null is passed.
            return (context.Source as GraphQLMethodCallContextWrapper)?.GetArgument(parameter.ParameterType, parameter.Name)
                ?? (parameter.HasDefaultValue ? parameter.DefaultValue : null);
        }
    }
}
