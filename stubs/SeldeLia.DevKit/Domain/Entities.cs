// Replaces the maker's framework: the entity base types, written from how the tracking module uses them.
using MongoDB.Bson;

namespace SeldeLia.DevKit.Domain.Entities;

public abstract class Entity
{
    protected Entity()
    {
        Id = ObjectId.GenerateNewId().ToString();
        CreationTime = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Stored as _id by the driver's naming convention.
    /// </summary>
    public string Id { get; protected set; }
    public DateTimeOffset CreationTime { get; protected set; }
}

public abstract class AggregateRoot : Entity
{
    public int Version { get; protected set; }
}
