/*
 * Enum of the three kinds of change a ChangeItem can record. Each member gets its display name
 * from a TrackingResource entry through the Display attribute, so the label can be localized.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Tracking.Resources;

namespace SeldeLia.DevKit.Tracking.Domain;

public enum ChangeType
{
    /// <summary>
    /// Edited is the first member, so its value is 0 and it is the default of an unset ChangeType.
    /// </summary>
    [Display(Name = nameof(TrackingResource.ChangeType_Edited), ResourceType = typeof(TrackingResource))]
    Edited,
    [Display(Name = nameof(TrackingResource.ChangeType_Added), ResourceType = typeof(TrackingResource))]
    Added,
    [Display(Name = nameof(TrackingResource.ChangeType_Removed), ResourceType = typeof(TrackingResource))]
    Removed
}
