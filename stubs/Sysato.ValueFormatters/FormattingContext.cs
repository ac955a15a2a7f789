// Stand-in for the Sysato.ValueFormatters package, which no registry serves.
using System;

namespace Sysato.ValueFormatters
{
    public class FormattingContext
    {
        public IServiceProvider ServiceProvider { get; set; }
        public object Value { get; set; }
        public string PropertyName { get; set; }
        public object Target { get; set; }
    }
}
