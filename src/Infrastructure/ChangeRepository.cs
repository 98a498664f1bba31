/*
 * Stores and queries Change records in a MongoDB collection, mostly per entity id and ordered by
 * the DateTime part of CreationTime. Single-entity lookups return the earliest or latest change.
 * Distinct queries list entity types, titles and actors, and two aggregation pipelines count
 * distinct actors or entities. Search and ChangesCount build their filter with the same GetFilter
 * call, so a page of results and its total count agree for the same arguments. Two delete methods
 * trim history, one by a count of oldest records per entity and one by age across the whole
 * collection.
 */
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Tracking.Domain;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Tracking.Infrastructure
{
    internal class ChangeRepository : MongoDbBaseRepository<Change>, IChangeRepository
    {
        private readonly IMongoCollection<Change> _changes;
        /// <summary>
        /// The base repository is given dbContext.Changes as well, while this class keeps its own
        /// reference for the queries below.
        /// </summary>
        public ChangeRepository(TrackingDbContext dbContext) : base(dbContext.Changes)
        {
            _changes = dbContext.Changes;
        }

        /// <summary>
        /// Sorting ascending and taking the first gives the oldest change. FirstOrDefaultAsync
        /// yields null when the entity has no changes.
        /// </summary>
        public async Task<Change> GetFirstChange(string entityId)
        {
            return await _changes.Find(t => t.EntityId == entityId)
                .SortBy(t => t.CreationTime.DateTime)
                .FirstOrDefaultAsync();
        }
        
        public async Task<Change> GetLastChange(string entityId)
        {
            return await _changes.Find(t => t.EntityId == entityId)
                .SortByDescending(t => t.CreationTime.DateTime)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The field is named by the string "EntityType", so it must match the stored element name,
        /// because nothing checks it against Change when the code is compiled.
        /// </summary>
        public async Task<IEnumerable<string>> GetEntityTypes()
        {
            return await _changes.Distinct<string>("EntityType",
                    FilterDefinition<Change>.Empty)
                .ToListAsync();
        }

        public async Task<IEnumerable<string>> GetChangeTitles(string entityId)
        {
            var filter = Builders<Change>.Filter.Eq(t => t.EntityId, entityId);

            return await _changes.Distinct<string>("ChangeTitle", filter)
                .ToListAsync();
        }

        /// <summary>
        /// Both empty and null ActorId values are excluded, so changes without an actor never show
        /// up as a blank entry.
        /// </summary>
        public async Task<IEnumerable<string>> GetActors(string entityId)
        {
            var filter = Builders<Change>.Filter.And(
                Builders<Change>.Filter.Eq(t => t.EntityId, entityId),
                Builders<Change>.Filter.Ne(t => t.ActorId, ""),
                Builders<Change>.Filter.Ne(t => t.ActorId, null)
            );

            return await _changes.Distinct<string>("ActorId", filter).ToListAsync();
        }
        
        /// <summary>
        /// Removes the excessCount oldest changes of one entity. For example, with 12 stored and
        /// excessCount 2, the two earliest are deleted and 10 remain. The ids are fetched first
        /// with sort and limit because DeleteManyAsync takes only a filter.
        /// </summary>
        public async Task RemoveExcessChanges(string entityId, int excessCount)
        {
            var filter = Builders<Change>.Filter.Eq(t => t.EntityId, entityId);
            var sort = Builders<Change>.Sort.Ascending(t => t.CreationTime.DateTime);
            var idsToDelete = await _changes.Find(filter).Sort(sort).Limit(excessCount).Project(t => t.Id).ToListAsync();
            // When nothing matched, no delete is sent.
            if (idsToDelete.Count > 0)
            {
                var deleteFilter = Builders<Change>.Filter.In(t => t.Id, idsToDelete);
                await _changes.DeleteManyAsync(deleteFilter);
            }
        }

        /// <summary>
        /// The cutoff is computed in UTC and applies to every entity. With 30, each change created
        /// before the moment 30 days ago is deleted. The task is returned without being awaited.
        /// </summary>
        public Task RemoveOldChanges(int daysRetentionLimit)
        {
            var filter = Builders<Change>.Filter.Lt(e => e.CreationTime.DateTime,
                    DateTime.UtcNow.AddDays(-daysRetentionLimit));

            return _changes.DeleteManyAsync(filter);
        }

        public async Task<IEnumerable<Change>> Search(string? entityId, string? entityType, string? actorId, string? changeTitle, string term, int pageNumber, int recordsPerPage, SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime)
        {
            var filter = GetFilter(entityId,entityType,actorId, changeTitle, term,fromDateTime,toDateTime);

            var sort = sortOrder == SortOrder.Descending
                ? Builders<Change>.Sort
                    .Descending(t => t.CreationTime.DateTime)
                : Builders<Change>.Sort.Ascending(t => t.CreationTime.DateTime);

            // pageNumber is 1-based. For example, page 3 with 20 per page skips 40 and returns
            // records 41 to 60.
            return await _changes.Find(filter)
                .Sort(sort)
                .Skip(recordsPerPage * (pageNumber - 1))
                .Limit(recordsPerPage)
                .ToListAsync();
        }

        public async Task<long> ChangesCount(string? entityId,
            string? entityType,
            string? actorId,
            string? changeTitle,
            string term,
            DateTime? fromDateTime, DateTime? toDateTime)
        {
            var filter = GetFilter(entityId, entityType, actorId, changeTitle, term, fromDateTime, toDateTime);
            return await _changes.CountDocumentsAsync(filter);
        }
        public async Task<long> ActorsCount(string entityId)
        {
            //filter by entity id and actor id not null or empty
            var filter = Builders<Change>.Filter.And(
                Builders<Change>.Filter.Eq(t => t.EntityId, entityId),
                Builders<Change>.Filter.Ne(t => t.ActorId, ""),
                Builders<Change>.Filter.Ne(t => t.ActorId, null)
            );

            //count distinct actor ids
            var entityActorCount = await _changes.Aggregate()
                .Match(filter)
                .Group(c => c.ActorId, g =>
                    new { Count = g.Count() })
                .Count()
                .FirstOrDefaultAsync();

            // When no change matches, the pipeline yields no document, so the null result falls
            // back to 0.
            return entityActorCount?.Count ?? 0;
        }
        public async Task<long> EntitiesCount(string entityType)
        {
            //filter by entitytype
            var filter = Builders<Change>.Filter.Eq(t => t.EntityType, entityType);
            //count distinct entity ids
            var entityCount = await _changes.Aggregate()
                .Match(filter)
                .Group(c => c.EntityId, g =>
                    new { Count = g.Count() })
                .Count()
                .FirstOrDefaultAsync();

            return entityCount?.Count ?? 0;
        }

        /// <summary>
        /// Each non-blank argument adds one condition, and all of them are joined with And.
        /// entityId, entityType and changeTitle go through RemoveSpaces, while actorId is compared
        /// as given.
        /// </summary>
        FilterDefinition<Change> GetFilter(string? entityId, string? entityType, string? actorId, string? changeTitle,string term, DateTime? fromDateTime, DateTime? toDateTime)
        {
            var builder = Builders<Change>.Filter;
            var filters = new List<FilterDefinition<Change>>();
            
            if(!entityId.IsNullOrEmptyOrWhiteSpace())
            {
                filters.Add(builder.Eq(u => u.EntityId, StringExtensions.RemoveSpaces(entityId)));
            }
            if (!entityType.IsNullOrEmptyOrWhiteSpace())
            {
                filters.Add(builder.Eq(u => u.EntityType, StringExtensions.RemoveSpaces(entityType)));
            }
            if (!actorId.IsNullOrEmptyOrWhiteSpace())
            {
                filters.Add(builder.Eq(u => u.ActorId, actorId));
            }
            if (!changeTitle.IsNullOrEmptyOrWhiteSpace())
            {
                filters.Add(builder.Eq(u => u.ChangeTitle, StringExtensions.RemoveSpaces(changeTitle)));
            }
            if (fromDateTime != null)
            {
                // Both bounds are converted to UTC before comparing, and both are inclusive.
                filters.Add(builder.Gte(t => t.CreationTime.DateTime, fromDateTime.Value.ToUniversalTime()));
            }
            if (toDateTime != null)
            {
                filters.Add(builder.Lte(t => t.CreationTime.DateTime, toDateTime.Value.ToUniversalTime()));
            }

            // The meaning of term depends on entityId. Without an entity id, term must equal the
            // entity id or the actor id exactly, or occur anywhere in ChangeTitle ignoring case.
            // Regex.Escape makes characters like dots or brackets in term match literally.
            if(!term.IsNullOrEmptyOrWhiteSpace() && entityId.IsNullOrEmptyOrWhiteSpace())
            {
                //term should be either equal to entityid or to actorid or Change Title match
                filters.Add(builder.Or( builder.Eq(u => u.EntityId, term), builder.Eq(u => u.ActorId, term), builder.Regex(u => u.ChangeTitle, new BsonRegularExpression(Regex.Escape(StringExtensions.RemoveSpaces(term)), "i"))));
            }
            // With an entity id, a change matches when at least one of its ChangeItems contains
            // term in its property name, original value or new value.
            if (!term.IsNullOrEmptyOrWhiteSpace() && !entityId.IsNullOrEmptyOrWhiteSpace())
            {
                //search elements
                filters.Add(builder.ElemMatch(u => u.ChangeItems, ci => ci.PropertyName.Contains(term) || ci.OriginalValue.Contains(term) || ci.NewValue.Contains(term)));
            }

            if (filters.Count > 0)
            {
                return builder.And(filters);
            }
            else
            {
                // With no conditions, Empty matches every document, so an unfiltered Search pages
                // through the whole collection.
                return builder.Empty;
            }
        }
    }
}
