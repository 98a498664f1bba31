/*
 * Read-side copy of a ChangeItem: property path, old and new text values and change kind.
 */
using SeldeLia.DevKit.Tracking.Domain;

namespace SeldeLia.DevKit.Tracking.Dtos
{
    public class GetChangeItemDto
    {
        public required string PropertyName { get; set; }
        public string? OriginalValue { get; set; }
        public string? NewValue { get; set; }
        public ChangeType ChangeType { get; set; }
    }
}
