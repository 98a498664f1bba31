/*
 * Repository contract for Change records built on IBaseRepository. It adds lookups by entity id,
 * entity type, actor and change title, a filtered and paged search, counts, and removal of changes
 * by age or by number per entity.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Services;

namespace SeldeLia.DevKit.Tracking.Domain;

public interface IChangeRepository : IBaseRepository<Change>
{
    Task<IEnumerable<string>> GetEntityTypes();
    Task<IEnumerable<string>> GetChangeTitles(string entityId);
    Task<IEnumerable<string>> GetActors(string entityId);
    /// <summary>
    /// Every filter is nullable; paging uses a page number plus a page size, with sorting and an
    /// optional date range.
    /// </summary>
    Task<IEnumerable<Change>> Search(string? entityId, string? entityType, string? actorId, string? changeTitle, string? term,
        int pageNumber, int recordsPerPage, SortOrder sortOrder, DateTime? fromDateTime, DateTime? toDateTime);
    /// <summary>
    /// Takes the same filters as Search but no paging or sort. String filters default to an empty
    /// string and dates default to null.
    /// </summary>
    Task<long> ChangesCount(string? entityId = "", string? entityType = "", string? actorId = "", string? changeTitle = "",
        string? term = "", DateTime? fromDateTime = default, DateTime? toDateTime = default);
    Task<Change?> GetFirstChange(string entityId);
    Task<Change?> GetLastChange(string entityId);
    Task RemoveOldChanges(int daysRetentionLimit);
    Task RemoveExcessChanges(string entityId, int excessCount);
    Task<long> EntitiesCount(string entityType);
    Task<long> ActorsCount(string entityId);
}
