// Replaces the maker's framework: the string helpers, written from how the tracking module uses them.
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace SeldeLia.DevKit.Core.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrEmptyOrWhiteSpace([NotNullWhen(false)] this string? value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    public static string RemoveSpaces(this string value)
    {
        return value.Replace(" ", string.Empty);
    }

    /// <summary>
    /// "CustomerOrder" becomes "Customer Order" and "HTTPRequest" becomes "HTTP Request";
    /// RemoveSpaces gives the stored name back.
    /// </summary>
    public static string ToSpacedWords(this string value)
    {
        return Regex.Replace(value, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
    }
}
