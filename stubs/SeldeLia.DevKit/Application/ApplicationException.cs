// Replaces the maker's framework: an exception whose message comes from a resource, written from how the tracking module uses it.
using System.Resources;
using SeldeLia.DevKit.Core.Exceptions;

namespace SeldeLia.DevKit.Application.Exceptions;

public class ApplicationException : Exception
{
    /// <summary>
    /// The message is the resource text of resourceKey, filled with the placeholders in order.
    /// </summary>
    public ApplicationException(string resourceKey, Type resourceType, List<MessagePlaceholder> placeholders)
        : base(string.Format(new ResourceManager(resourceType).GetString(resourceKey)!,
            placeholders.Select(p => (object)p.GetText()).ToArray()))
    {
    }
}
