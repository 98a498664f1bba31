/*
 * Query message that carries every search filter and paging value for SearchChangesUseCase, which
 * passes them on to the change repository.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Dtos;

namespace SeldeLia.DevKit.Tracking.UseCases.SearchChanges;

[DoNotLogQueryResult]
internal class SearchChangesRequest : BaseQuery<SearchOutputDto<GetChangeDto>>
{
    /// <summary>
    /// In this constructor pageNumber comes before recordsPerPage, the reverse of the assignments
    /// and properties below. Both are int, so callers such as ChangeService must match positions
    /// exactly. The two date bounds are nullable and are forwarded as given.
    /// </summary>
    public SearchChangesRequest(
        string entityId,
        string entityType,
        string actorId,
        string changeTitle,
        string term,
        int pageNumber,
        int recordsPerPage,
        SortOrder sortOrder,
        DateTime? fromDateTime,
        DateTime? toDateTime,
        QueryOptions? options = null) : base(options)
    {
        EntityId = entityId;
        EntityType = entityType;
        ActorId = actorId;
        ChangeTitle = changeTitle;
        Term = term;
        RecordsPerPage = recordsPerPage;
        PageNumber = pageNumber;
        SortOrder = sortOrder;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
    }

    public string EntityId { get; }
    public string EntityType { get; }
    public string ActorId { get; set; }
    public string ChangeTitle { get; }
    public string Term { get; }
    public int RecordsPerPage { get; }
    public int PageNumber { get; }
    public SortOrder SortOrder { get; }
    public DateTime? FromDateTime { get; }
    public DateTime? ToDateTime { get; }
}
