/*
 * Value object for one property-level change, holding the property name, its original and new
 * values as strings, and the kind of change. The constructor is private, so instances come only
 * from Create, which copies its arguments as given. The empty CheckPolicies override imposes no
 * rules on any value.
 */
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Tracking.Domain;

public record ChangeItem : BaseValueObject
{
    public string PropertyName { get; private set; }
    public string OriginalValue { get; private set; }
    public string NewValue { get; private set; }
    public ChangeType ChangeType { get; private set; }
    
    private ChangeItem(string propertyName, string originalValue, string newValue, ChangeType changeType)
    {
        PropertyName = propertyName;
        OriginalValue = originalValue;
        NewValue = newValue;
        ChangeType = changeType;
    }

    public static ChangeItem Create(string propertyName, string originalValue, string newValue, ChangeType changeType)
    {
        return new ChangeItem(propertyName, originalValue, newValue, changeType);
    }

    protected override void CheckPolicies()
    {
        // no policies to check
    }
}
