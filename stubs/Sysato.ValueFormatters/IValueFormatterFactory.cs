// Stand-in for the Sysato.ValueFormatters package, which no registry serves.
using System.Reflection;

namespace Sysato.ValueFormatters
{
    public interface IValueFormatterFactory
    {
        /// <summary>
        /// The formatter for the property, or null where no formatter applies.
        /// </summary>
        IValueFormatter CreateValueFormatter(PropertyInfo propertyInfo);
    }
}
