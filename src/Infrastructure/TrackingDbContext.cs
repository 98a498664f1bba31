/*
 * MongoDB context for tracking that exposes the Changes collection; the base constructor receives
 * the settings and a fixed string. CreateIndexes adds three non-unique ascending indexes on
 * EntityId, EntityType and ActorId, the same fields SearchChangesInputDto can filter on; they
 * cannot be unique because one entity collects many Change records.
 */
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Tracking.Domain;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Tracking.Infrastructure;

internal class TrackingDbContext : MongoDbContext
{
    public TrackingDbContext(MongoDbSettings mongoDbSettings) : base(mongoDbSettings, "CB_")
    {
    }

    public IMongoCollection<Change> Changes { get; private set; } = null!;

    protected override void CreateIndexes()
    {
        Changes.Indexes.CreateOne(
            new CreateIndexModel<Change>(
                Builders<Change>.IndexKeys.Ascending(x => x.EntityId),
                new CreateIndexOptions { Name = "EntityId", Unique = false }
            )
        );
        
        Changes.Indexes.CreateOne(
            new CreateIndexModel<Change>(
                Builders<Change>.IndexKeys.Ascending(x => x.EntityType),
                new CreateIndexOptions { Name = "EntityType", Unique = false }
            )
        );
        
        Changes.Indexes.CreateOne(
            new CreateIndexModel<Change>(
                Builders<Change>.IndexKeys.Ascending(x => x.ActorId),
                new CreateIndexOptions { Name = "ActorId", Unique = false }
            )
        );
    }
}
