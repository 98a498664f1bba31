/*
 * Builds the not-found error for a change lookup: the message key Record_Not_Found is read from
 * CoreResource and filled with the localized Change name from TrackingResource and the searched
 * key as plain text.
 */
using SeldeLia.DevKit.Application.Exceptions;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Tracking.Resources;

namespace SeldeLia.DevKit.Tracking.Exceptions;

internal class TrackingExceptions
{
    public static ApplicationException ChangeNotFound(string searchedKey)
    {
        return new ApplicationException("Record_Not_Found", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(TrackingResource.Change, typeof(TrackingResource)),
                MessagePlaceholder.CreatePlainText(searchedKey)
            });
    }
}
