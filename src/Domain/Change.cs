/*
 * Holds one recorded change of an entity: its id and type, a title, the acting user, the entity
 * version, the full JSON snapshot after the change and the per-property ChangeItems. Instances
 * come only from Create, since the constructor is private; ChangeItems starts empty and is filled
 * afterwards through SetChangeItems.
 */
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Tracking.Domain;

public sealed class Change : Entity
{
    private Change(
        string entityId,
        string? entityType,
        string changeTitle,
        string? actorId,
        int version,
        string snapshot)
    {
        ChangeItems = new List<ChangeItem>();

        EntityId = entityId;
        EntityType = entityType;
        ChangeTitle = changeTitle;
        ActorId = actorId;
        Version = version;
        Snapshot = snapshot;
    }

    public string EntityId { get; private set; }
    public string? EntityType { get; private set; }
    public string ChangeTitle { get; private set; }
    public string? ActorId { get; private set; }
    public int Version { get; private set; }
    public List<ChangeItem> ChangeItems { get; private set; }
    public string Snapshot { get; private set; }

    public static Change Create(
        string entityId,
        string? entityType,
        string? changeTitle,
        string? actorId,
        int version,
        string snapshot)
    {
        // Only null is replaced; an empty or whitespace title is kept as given.
        changeTitle ??= "NoChangeTitle";

        return new Change(
            entityId: entityId,
            entityType: entityType,
            changeTitle: changeTitle,
            actorId: actorId,
            version: version,
            snapshot: snapshot);
    }

    public void SetChangeItems(List<ChangeItem> changes)
    {
        // Stores the given list itself, not a copy, and a null argument is stored as is.
        ChangeItems = changes;
    }
}
