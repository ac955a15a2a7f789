// Stand-in for the Sysato.ValueFormatters package, which no registry serves: it formats a property
// that carries [DisplayFormat(DataFormatString = ...)] with that string, in the invariant culture.
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;

namespace Sysato.ValueFormatters
{
    public class ValueFormatterFactory : IValueFormatterFactory
    {
        public IValueFormatter CreateValueFormatter(PropertyInfo propertyInfo)
        {
            var format = propertyInfo.GetCustomAttribute<DisplayFormatAttribute>()?.DataFormatString;
            return format == null ? null : new DisplayFormatValueFormatter(format);
        }

        private class DisplayFormatValueFormatter : IValueFormatter
        {
            private readonly string _format;

            public DisplayFormatValueFormatter(string format)
            {
                _format = format;
            }

            public string Format(FormattingContext context)
            {
                return string.Format(CultureInfo.InvariantCulture, _format, context.Value);
            }
        }
    }
}
