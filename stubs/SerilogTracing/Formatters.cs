// Stand-in for the SerilogTracing.Expressions package (not served by the NuGet registry here).
// Only the member that this project calls is provided; it hands on to Serilog.Expressions.
using Serilog.Formatting;
using Serilog.Templates;
using Serilog.Templates.Themes;

namespace SerilogTracing.Expressions;

/// <summary>
/// Text formatters for console output.
/// </summary>
public static class Formatters
{
    /// <summary>
    /// A console formatter with timestamp, level, message and exception, coloured by the theme.
    /// </summary>
    public static ITextFormatter CreateConsoleTextFormatter(TemplateTheme? theme = null)
    {
        return new ExpressionTemplate(
            "[{@t:HH:mm:ss} {@l:u3}] {@m}\n{#if @x is not null}{@x}\n{#end}",
            theme: theme);
    }
}
