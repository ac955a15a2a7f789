/*
 * Extension helpers for mapping CLR members to GraphQL types: they unwrap NonNullGraphType<X>,
 * detect Nullable<X>, and decide whether a parameter or property is required, which
 * ObjectGraphTypeBuilder uses to pick non-null or nullable graph types.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using GraphQL.Types;

namespace Sellaro.GraphQL.Utility
{
    /// <summary>
    /// 工具方法
    /// </summary>
    public static class GraphTypeUtility
    {
        /// <summary>
        /// NonNullGraphType&lt;IntGraphType&gt; gives IntGraphType; any other type, generic or not,
        /// gives null.
        /// </summary>
        public static Type GetNullableGraphType(this Type type)
        {
            if (type.IsGenericType == false)
            {
                return null;
            }
            var genericTypeDefinition = type.GetGenericTypeDefinition();
            if (genericTypeDefinition != typeof(NonNullGraphType<>))
            {
                return null;
            }
            return type.GetGenericArguments()[0];
        }

        /// <summary>
        /// True only for Nullable&lt;X&gt;.
        /// </summary>
        public static bool IsNullable(this Type type)
        {
            return Nullable.GetUnderlyingType(type) != null;
        }

        /// <summary>
        /// 判断方法参数是否是 必填的
        /// </summary>
        /// <param name="parameterInfo"></param>
        /// <returns></returns>
        public static bool IsRequired(this ParameterInfo parameterInfo)
        {
            // [Required] wins; otherwise a default value makes the parameter optional, as in int
            // page = 1, and having no default makes it required even for int? or string.
            if (parameterInfo.GetCustomAttribute<RequiredAttribute>() != null)
            {
                return true;
            }

            if (parameterInfo.HasDefaultValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 判断成员是否是 必填的
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        public static bool IsRequired(this PropertyInfo propertyInfo)
        {
            // int is required, while int? and string are required only with [Required].
            if (propertyInfo.GetCustomAttribute<RequiredAttribute>() != null)
            {
                return true;
            }

            if (propertyInfo.PropertyType.IsValueType && !propertyInfo.PropertyType.IsNullable())
            {
                return true;
            }
            return false;
        }
    }
}
