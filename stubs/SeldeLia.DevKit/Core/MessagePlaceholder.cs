// Replaces the maker's framework: a value put into a resource message, written from how the tracking module uses it.
using System.Resources;

namespace SeldeLia.DevKit.Core.Exceptions;

public class MessagePlaceholder
{
    private readonly string _value;
    private readonly Type? _resourceType;

    private MessagePlaceholder(string value, Type? resourceType)
    {
        _value = value;
        _resourceType = resourceType;
    }

    public static MessagePlaceholder CreateResource(string name, Type resourceType) => new(name, resourceType);

    public static MessagePlaceholder CreatePlainText(string text) => new(text, null);

    /// <summary>
    /// A resource placeholder is looked up in its own resource type; plain text is used as it is.
    /// </summary>
    public string GetText()
    {
        return _resourceType is null ? _value : new ResourceManager(_resourceType).GetString(_value)!;
    }
}
