// Replaces the maker's framework: the MongoDB context and base repository, written from how the tracking module uses them.
using System.Reflection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using SeldeLia.DevKit.Domain.Services;

namespace SeldeLia.DevKit.Infrastructure.Database;

public class MongoDbSettings
{
    public string ConnectionString { get; set; } = null!;
    public string DatabaseName { get; set; } = null!;
}

public abstract class MongoDbContext
{
    static MongoDbContext()
    {
        BsonSerializer.TryRegisterSerializer(typeof(DateTimeOffset), new DateTimeOffsetDocumentSerializer());
    }

    /// <summary>
    /// Sets each IMongoCollection property of the derived context to the collection named
    /// prefix + property name, then creates the indexes.
    /// </summary>
    protected MongoDbContext(MongoDbSettings settings, string collectionPrefix)
    {
        var database = new MongoClient(settings.ConnectionString).GetDatabase(settings.DatabaseName);
        var getCollection = typeof(IMongoDatabase).GetMethod(nameof(IMongoDatabase.GetCollection))!;

        foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (!property.PropertyType.IsGenericType ||
                property.PropertyType.GetGenericTypeDefinition() != typeof(IMongoCollection<>))
                continue;

            var collection = getCollection.MakeGenericMethod(property.PropertyType.GetGenericArguments())
                .Invoke(database, [collectionPrefix + property.Name, null]);
            property.SetValue(this, collection);
        }

        CreateIndexes();
    }

    protected virtual void CreateIndexes()
    {
    }
}

public abstract class MongoDbBaseRepository<T> : IBaseRepository<T>
{
    private readonly IMongoCollection<T> _collection;

    protected MongoDbBaseRepository(IMongoCollection<T> collection)
    {
        _collection = collection;
    }

    public Task AddAsync(T entity)
    {
        return _collection.InsertOneAsync(entity);
    }
}

/// <summary>
/// Stores a DateTimeOffset as {DateTime, Ticks, Offset} and lets queries name its DateTime member,
/// which renders to the field "DateTime".
/// </summary>
internal sealed class DateTimeOffsetDocumentSerializer : SerializerBase<DateTimeOffset>, IBsonDocumentSerializer
{
    private readonly DateTimeOffsetSerializer _inner = new(BsonType.Document);

    public override DateTimeOffset Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
    {
        return _inner.Deserialize(context, args);
    }

    public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, DateTimeOffset value)
    {
        _inner.Serialize(context, args, value);
    }

    public bool TryGetMemberSerializationInfo(string memberName, out BsonSerializationInfo? serializationInfo)
    {
        serializationInfo = memberName == nameof(DateTimeOffset.DateTime)
            ? new BsonSerializationInfo(memberName, DateTimeSerializer.UtcInstance, typeof(DateTime))
            : null;
        return serializationInfo is not null;
    }
}
