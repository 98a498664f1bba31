/*
 * Exposes the tracking queries as a service. Each method builds one request object from its
 * arguments and hands it to the inherited _requestDispatcher through SendQuery. It returns the
 * Result that comes back without further processing. The handlers in the UseCases folder receive
 * those requests, so all filtering, counting and email lookup happen there rather than here.
 */
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Dtos;

namespace SeldeLia.DevKit.Tracking.Services;

internal class ChangeService : ApplicationService, IChangeService
{
    public ChangeService(IRequestDispatcher requestDispatcher) : base(requestDispatcher)
    {
    }

    public async Task<Result<IEnumerable<string>>> GetEntityTypes()
    {
        return await _requestDispatcher.SendQuery(new UseCases.GetEntityTypes.GetEntityTypesRequest());
    }

    public async Task<Result<IEnumerable<string>>> GetChangeTitles(string entityId)
    {
        return await _requestDispatcher.SendQuery(new UseCases.GetChangeTitles.GetChangeTitlesRequest(entityId));
    }

    public async Task<Result<GetChangesInsightsByEntityIdDto>> GetChangesInsightsByEntityId(
        string entityId)
    {
        return await _requestDispatcher.SendQuery(new UseCases.GetChangesInsightsByEntityId.GetChangesInsightsByEntityIdRequest(entityId));
    }

    public async Task<Result<IEnumerable<GetChangesInsightsByEntityTypeDto>>> GetChangesInsightsByEntityTypes()
    {
        return await _requestDispatcher.SendQuery(new UseCases.GetChangesInsightsByEntityTypes.GetChangesInsightsByEntityTypesRequest());
    }

    public async Task<Result<SearchOutputDto<GetChangeDto>>> SearchChanges(SearchChangesInputDto input)
    {
        // Arguments are passed by position, and PageNumber and RecordsPerPage are both int, so
        // swapping them would still compile; keep this order in step with the SearchChangesRequest
        // constructor. A null input throws here as soon as its first field is read.
        return await _requestDispatcher.SendQuery(new UseCases.SearchChanges.SearchChangesRequest(
            input.EntityId,
            input.EntityType,
            input.ActorId,
            input.ChangeTitle,
            input.Term,
            input.PageNumber,
            input.RecordsPerPage,
            input.SortOrder,
            input.FromDateTime,
            input.ToDateTime));
    }

    public async Task<Result<IEnumerable<GetActorDto>>> GetActors(string entityId)
    {
        return await _requestDispatcher.SendQuery(new UseCases.GetActors.GetActorsRequest(entityId));
    }
}
