/*
 * Builds GraphQL fields by reflection in two ways. BuildProperties turns each readable and
 * writable property of T into a field, plus a string field named Name_fmt when a value formatter
 * exists for it. BuildMethods turns each public instance method of a service type into a field
 * whose arguments come from the method's parameters. Formatted fields resolve through a static
 * per-T registry of PropertyFormatterHolder instances, keyed by property name and filled while
 * building, so BuildProperties must run before those fields resolve. Methods returning IQueryable
 * get a queryable object type; other methods get a result type and a method-call resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GraphQL;
using GraphQL.Resolvers;
using GraphQL.Types;
using GraphQL.Utilities;
using Sysato.ValueFormatters;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Sellaro.DependencyInjection;
using Sellaro.GraphQL.Query;
using GraphQLAttribute = Sellaro.GraphQL.Query.GraphQLAttribute;

namespace Sellaro.GraphQL.Utility
{

    /// <summary>
    /// ObjectGraphType 属性构建器
    /// 为 ObjectGraphType 添加 Property 属性/方法
    /// </summary>
    public class ObjectGraphTypeBuilder : ISingletonDependency, IDisposable
    {
        /// <summary>
        /// _serviceProvider is handed to every formatter holder so formatters can resolve services;
        /// _loggerFactory goes to the method resolvers and queryable types.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IValueFormatterFactory _valueFormatterFactory;
        private readonly ILoggerFactory _loggerFactory;

        public ObjectGraphTypeBuilder(IServiceProvider serviceProvider, IValueFormatterFactory valueFormatterFactory, ILoggerFactory loggerFactory)
        {
            _serviceProvider = serviceProvider;
            _valueFormatterFactory = valueFormatterFactory;
            _loggerFactory = loggerFactory;
        }

        public void BuildProperties<T>(ComplexGraphType<T> target)
        {
            BuildProperties<T>(target, new FieldsContext());
        }

        /// <summary>
        /// Skips properties the target already has a field for, so fields declared by hand win. It
        /// also skips names in ExcludedProperties, matched exactly and case-sensitively; a null
        /// exclusion array excludes nothing.
        /// </summary>
        public void BuildProperties<T>(ComplexGraphType<T> target, FieldsContext context)
        {
            var propInfos = typeof(T).GetProperties().Where(x => x.CanRead && x.CanWrite).ToList();
            foreach (var propInfo in propInfos)
            {
                if (target.HasField(propInfo.Name))
                {
                    continue;
                }

                if (context.ExcludedProperties?.Any(x => x == propInfo.Name) == true)
                {
                    continue;
                }

                // Each property yields the raw accessor and, only if a formatter exists, the
                // Name_fmt accessor; the null from CreatePropertyFmtAccessor is dropped here.
                var fieldInfos = CreateFieldInfos<T>(propInfo).Where(x => x != null);
                foreach (var fieldInfo in fieldInfos)
                {
                    AddProperty<T>(target, fieldInfo);
                }
            }

            // The name falls back to the CLR type name only when none was set, so a name given
            // earlier is kept.
            if (string.IsNullOrEmpty(target.Name))
            {
                target.Name = typeof(T).Name;
            }
        }

        /// <summary>
        /// 根据 PropertyInfo 构造多个 BuildingFieldInfo
        /// </summary>
        /// <param name="propInfo"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private IEnumerable<BuildingFieldInfo<T>> CreateFieldInfos<T>(PropertyInfo propInfo)
        {
            // 构造属性访问器
            yield return CreatePropertyAccessor<T>(propInfo);

            // 构造属性格式化后的访问器
            yield return CreatePropertyFmtAccessor<T>(propInfo);
        }

        /// <summary>
        /// 构造属性直接访问的访问器
        /// </summary>
        /// <param name="propInfo"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private BuildingFieldInfo<T> CreatePropertyAccessor<T>(PropertyInfo propInfo)
        {
            // Builds x => (object)x.Prop; the boxing Convert lets value-type properties fit
            // Func<T, object>.
            var parameterExp = Expression.Parameter(typeof(T), "x");
            var lambdaExpression = Expression.Lambda<Func<T, object>>(
                Expression.Convert(Expression.Property(parameterExp, propInfo), typeof(object)),
                parameterExp
            );
            // FieldType stays the CLR property type; AddProperty maps it to a graph type and uses
            // IsRequired to decide non-null wrapping.
            return new BuildingFieldInfo<T>()
            {
                FieldName = propInfo.Name,
                FieldType = propInfo.PropertyType,
                LambdaExpression = lambdaExpression,
                IsRequired = propInfo.IsRequired()
            };
        }

        /// <summary>
        /// 构造属性格式化后访问的访问器
        /// </summary>
        /// <param name="propInfo"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private BuildingFieldInfo<T> CreatePropertyFmtAccessor<T>(PropertyInfo propInfo)
        {
            // 获取属性的值格式化器
            var formatter = _valueFormatterFactory.CreateValueFormatter(propInfo);
            //Note: 无需使用格式化器时, 返回 null 不创建 *_fmt 属性访问器,
            if (formatter == null)
            {
                return null;
            }
            try
            {
                var parameterExp = Expression.Parameter(typeof(T), "x");
                // The expression calls the static GetInstanceValue with the property name as a
                // constant, so the holder is looked up by name each time the field resolves rather
                // than captured in the expression.
                var methodExp = Expression.Call(typeof(PropertyFormatterHolder<T>).GetMethod("GetInstanceValue"), Expression.Constant(propInfo.Name), parameterExp);
                // Assigning into the static dictionary for T replaces any holder left by an
                // earlier build of the same property, so the latest formatter serves every graph
                // type over T.
                PropertyFormatterHolder<T>.InstanceHolders[propInfo.Name] = new PropertyFormatterHolder<T>(formatter, _serviceProvider, propInfo);
                var lambdaExpression = Expression.Lambda<Func<T, object>>(
                    Expression.Convert(methodExp, typeof(object)),
                    parameterExp
                );
                // The _fmt field is always a nullable string, whatever the property's own type.
                return new BuildingFieldInfo<T>()
                {
                    FieldName = propInfo.Name + "_fmt",
                    FieldType = typeof(string),
                    LambdaExpression = lambdaExpression,
                    IsRequired = false
                };
            }
            catch (Exception ex)
            {
                // Any reflection or expression failure is rethrown with the name of the field that
                // could not be built.
                throw new SellaroFaultException("无法创建创建 " + propInfo.Name + "_fmt", ex);
            }
        }

        /// <summary>
        /// 添加一个属性
        /// </summary>
        /// <param name="target"></param>
        /// <param name="buildingFieldInfo"></param>
        /// <typeparam name="T"></typeparam>
        private void AddProperty<T>(ComplexGraphType<T> target, BuildingFieldInfo<T> buildingFieldInfo)
        {
            var fieldType = buildingFieldInfo.FieldType;
            var isRequired = buildingFieldInfo.IsRequired;
            Type graphType = null;
            // Nullable<X> is unwrapped first, so int? maps like int; its nullability is already
            // carried by IsRequired being false.
            fieldType = Nullable.GetUnderlyingType(fieldType) ?? fieldType;
            if (fieldType == typeof(byte[]))
            {
                // byte[] becomes a string field and gets no NonNullGraphType wrapping here, even
                // when marked [Required].
                graphType = typeof(StringGraphType);
            }
            else if (fieldType.IsEnum)
            {
                // Enums go through SellaroEnumerationGraphType, so numeric input values are
                // accepted.
                graphType = typeof(SellaroEnumerationGraphType<>).MakeGenericType(fieldType);
                if (isRequired)
                {
                    graphType = typeof(NonNullGraphType<>).MakeGenericType(graphType);
                }
            }
            else
            {
                // Other types go through GraphQL.NET's type mapping, which wraps the result in
                // NonNullGraphType when required: a plain int property gives
                // NonNullGraphType<IntGraphType>, and an int? property gives IntGraphType.
                graphType = fieldType.GetGraphTypeFromType(!buildingFieldInfo.IsRequired);
            }
            // When no graph type results, the property gets no field and no error is raised.
            if (graphType != null)
            {
                target.Field<object>(buildingFieldInfo.FieldName, buildingFieldInfo.LambdaExpression, !buildingFieldInfo.IsRequired, graphType);
            }
        }


        public void BuildMethods<TGraphType>(TGraphType target, Type targetType, IHttpContextAccessor httpContextAccessor)
            where TGraphType : GraphType, IComplexGraphType
        {
            // The target is named after the service type whose methods it takes.
            target.Name = targetType.Name;
            // Only public instance methods declared on targetType itself are taken; inherited ones
            // are not.
            var methods = targetType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
            foreach (var methodInfo in methods)
            {
                BuildForMethod(target, methodInfo, httpContextAccessor);
            }
        }

        public void BuildForMethod<TGraphType>(TGraphType target, MethodInfo methodInfo, IHttpContextAccessor httpContextAccessor)
            where TGraphType : GraphType, IComplexGraphType
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }
            var queryArguments = new QueryArguments();
            foreach (var parameterInfo in methodInfo.GetParameters())
            {
                var graphType = GetParameterGraphType(parameterInfo);
                // A parameter that is not required has its NonNullGraphType unwrapped: string name
                // = "x" goes from NonNullGraphType<StringGraphType> to StringGraphType.
                if (graphType.IsNullable() == false && parameterInfo.IsRequired() == false)
                {
                    graphType = graphType.GetNullableGraphType();
                    if (graphType == null)
                    {
                        // If the type was not a NonNullGraphType, for example an
                        // AutoInputGraphObjectType, the unwrap gives null and BuildForMethod
                        // returns, so the method gets no field and the arguments collected so far
                        // are dropped.
                        return;
                    }
                }
                queryArguments.Add(new QueryArgument(graphType) { Name = parameterInfo.Name });
            }
            // IQueryable return types become a field of a queryable object type; other return
            // types become a field resolved by MethodCallFieldResolver.
            if (typeof(IQueryable).IsAssignableFrom(methodInfo.ReturnType))
            {
                var methodAttr = methodInfo.GetCustomAttribute<GraphQLQueryAttribute>();
                if (methodAttr == null)
                {
                    throw new SellaroValidationException($"方法 {methodInfo.Name} 未定义 {nameof(GraphQLQueryAttribute)}");
                }
                // The element type comes from the return type's first generic argument, so the
                // return type must be generic: IQueryable<Order> with ItemType OrderDto gives
                // QueryableGraphObjectType<Order, OrderDto>.
                var queryGraphObjectType = typeof(QueryableGraphObjectType<,>).MakeGenericType(methodInfo.ReturnType.GetGenericArguments()[0], methodAttr.ItemType);
                // The name defaults to the camel-cased method name, so GetOrders becomes
                // getOrders. ResolvedType is created here, so QueryableGraphObjectType needs a
                // constructor taking the accessor, method and logger factory, or Activator throws.
                var fieldType = new FieldType()
                {
                    Name = methodAttr.Name ?? methodInfo.Name.ToCamelCase(),
                    Type = queryGraphObjectType,
                    Arguments = queryArguments,
                    ResolvedType = (IGraphType)Activator.CreateInstance(queryGraphObjectType, httpContextAccessor, methodInfo, _loggerFactory),
                    // The context is reused once the field has resolved, so the arguments are read
                    // from a copy when list and count resolve.
                    Resolver = new FuncFieldResolver<object>(ctx =>
                    {
                        var copy = ctx.Copy();
                        // The returned wrapper becomes the source object for the queryable type's
                        // fields; it reads each argument by type and name from the copy.
                        return new GraphQLMethodCallContextWrapper((type, name) => copy.GetArgument(type, name));
                    })
                };
                target.AddField(fieldType);
                return;
            }
            else
            {
                // Non-queryable methods need GraphQLAttribute; its Type, when set, overrides the
                // default ResultGraphObjectType over the method's return type.
                var methodAttr = methodInfo.GetCustomAttribute<GraphQLAttribute>();
                if (methodAttr == null)
                {
                    throw new SellaroValidationException($"方法 {methodInfo.Name} 未定义 {nameof(GraphQLAttribute)}");
                }
                var graphType = methodAttr.Type;
                if (graphType == null)
                {
                    graphType = typeof(ResultGraphObjectType<>).MakeGenericType(methodInfo.ReturnType);
                }
                target.AddField(new FieldType()
                {
                    Name = methodAttr.Name ?? methodInfo.Name.ToCamelCase(),
                    Type = graphType,
                    Arguments = queryArguments,
                    Resolver = new MethodCallFieldResolver(httpContextAccessor, methodInfo, _loggerFactory)
                });
            }
            return;
        }

        private Type GetParameterGraphType(ParameterInfo parameterInfo)
        {
            // 基元类型 或 字符串, 使用系统定义的对应类型.
            if (parameterInfo.ParameterType.IsPrimitive || parameterInfo.ParameterType == typeof(string))
            {
                // Primitives and string map to non-null scalars, so an int parameter gives
                // NonNullGraphType<IntGraphType>; BuildForMethod unwraps it when the parameter is
                // optional.
                return parameterInfo.ParameterType.GetGraphTypeFromType(false);
            }
            // All other types, including decimal, DateTime, enums and Nullable<X>, which are not
            // primitive, are treated as input object types.
            return typeof(AutoInputGraphObjectType<>).MakeGenericType(parameterInfo.ParameterType);
        }

        public void Dispose()
        {
            // Nothing to do.
        }

        /// <summary>
        /// Building fields definition.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private class BuildingFieldInfo<T>
        {
            public Type FieldType { get; set; }
            public string FieldName { get; set; }
            public bool IsRequired { get; set; }
            public Expression<Func<T, object>> LambdaExpression { get; set; }
        }

        /// <summary>
        /// Turns a property value into its formatted string; instances live in a static registry
        /// per T, shared by every builder, and the compiled expressions reach them through
        /// GetInstanceValue.
        /// </summary>
        public class PropertyFormatterHolder<T>
        {
            public static Dictionary<string, PropertyFormatterHolder<T>> InstanceHolders { get; set; } = new Dictionary<string, PropertyFormatterHolder<T>>();

            private readonly IValueFormatter _valueFormatter;
            private Func<T, object> _getValue;
            private readonly IServiceProvider _serviceProvider;
            private readonly string _propertyName;

            public PropertyFormatterHolder(IValueFormatter valueFormatter, IServiceProvider serviceProvider, PropertyInfo propertyInfo)
            {
                _valueFormatter = valueFormatter;
                _serviceProvider = serviceProvider;
                _propertyName = propertyInfo.Name;
                var parameterExp = Expression.Parameter(typeof(T), "x");
                var lambdaExpression = Expression.Lambda<Func<T, object>>(
                    Expression.Convert(Expression.Property(parameterExp, propertyInfo), typeof(object)),
                    parameterExp
                );
                // The getter is compiled once here, so each resolve only invokes a delegate.
                _getValue = lambdaExpression.Compile();
            }

            public static string GetInstanceValue(string key, T obj)
            {
                // A name not yet registered for T makes the dictionary indexer throw
                // KeyNotFoundException.
                return InstanceHolders[key].GetValue(obj);
            }

            public string GetValue(T obj)
            {
                var value = _getValue.Invoke(obj);
                // The formatter gets the raw value together with the owning object, property name
                // and service provider, so it can format using other members or services.
                var context = new FormattingContext()
                {
                    ServiceProvider = _serviceProvider,
                    Value = value,
                    PropertyName = _propertyName,
                    Target = obj
                };
                return _valueFormatter.Format(context);
            }
        }
    }
}
