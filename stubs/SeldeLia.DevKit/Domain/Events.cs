// Replaces the maker's framework: the event a host publishes when it saves an aggregate.
using MediatR;

namespace SeldeLia.DevKit.Domain.Events;

public class EntityChangedEvent<T> : INotification
{
    public EntityChangedEvent(T entitySnapshot, string? changeTitle = null)
    {
        EntitySnapshot = entitySnapshot;
        ChangeTitle = changeTitle;
    }

    public T EntitySnapshot { get; }
    public string? ChangeTitle { get; }
}
