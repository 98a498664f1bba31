// Replaces the maker's framework: the value object base, written from how the tracking module uses it.
namespace SeldeLia.DevKit.Domain.ValueObjects;

public abstract record BaseValueObject
{
    protected abstract void CheckPolicies();
}
