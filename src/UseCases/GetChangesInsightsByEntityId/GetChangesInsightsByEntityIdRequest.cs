/*
 * Query message naming the entity whose change summary GetChangesInsightsByEntityIdUseCase builds;
 * the optional QueryOptions are forwarded to BaseQuery.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Dtos;

namespace SeldeLia.DevKit.Tracking.UseCases.GetChangesInsightsByEntityId;

[DoNotLogQueryResult]
internal class GetChangesInsightsByEntityIdRequest : BaseQuery<GetChangesInsightsByEntityIdDto>
{
    public GetChangesInsightsByEntityIdRequest(string entityId, QueryOptions? options = null) : base(options)
    {
        EntityId = entityId;
    }

    public string EntityId { get; }
}
