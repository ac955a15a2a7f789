using System;
using GraphQL;
using GraphQLParser.AST;
using GraphQL.Types;

namespace Sellaro.GraphQL.Utility
{
    /// <summary>
    /// 参考 GraphQL.EnumerationGraphType 重新实现一次.
    /// 修改方法的实现为
    /// 1. ParseValue 时, 支持枚举类型对应的数字类型值.
    /// 2. Serialize 时, 输出的值按 GraphQL 的规则修改大小写.
    /// </summary>
    public class SellaroEnumerationGraphType<T> : EnumerationGraphType<T> where T : Enum
    {
        /// <summary>
        /// Strings and values already of type T go through the base name lookup. Anything else
        /// is converted to long and mapped onto T, e.g. 2 becomes the member whose value is 2.
        /// Non-numeric input throws from Convert.ToInt64.
        /// </summary>
        public override object Serialize(object value)
        {
            if (value == null)
            {
                return null;
            }
            // 如果是字符串, 直接返回.
            if (value is string str)
            {
                return base.Serialize(str);
            }
            // 枚举类型
            if (value is T enumValue)
            {
                return base.Serialize(enumValue);
            }
            // 其他类型, 如果是数字, 强转
            var longNumber = Convert.ToInt64(value);
            var transValue = Enum.ToObject(typeof(T), longNumber);
            return base.Serialize(transValue);
        }

        protected override string ChangeEnumCase(string val)
        {
            return base.ChangeEnumCase(val);
        }

        public override object ParseLiteral(GraphQLValue value)
        {
            return base.ParseLiteral(value);
        }

        /// <summary>
        /// Any value whose text parses as a long is mapped numerically, e.g. "3" or 3 become (T)3,
        /// even when no member has that value. Other input falls back to name parsing in the base
        /// class.
        /// </summary>
        public override object ParseValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (long.TryParse(value.ToString(), out var longValue))
            {
                return Enum.ToObject(typeof(T), longValue);
            }
            return base.ParseValue(value);
        }
    }

}
