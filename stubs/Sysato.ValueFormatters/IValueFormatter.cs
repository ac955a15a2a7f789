// Stand-in for the Sysato.ValueFormatters package, which no registry serves.
namespace Sysato.ValueFormatters
{
    public interface IValueFormatter
    {
        string Format(FormattingContext context);
    }
}
