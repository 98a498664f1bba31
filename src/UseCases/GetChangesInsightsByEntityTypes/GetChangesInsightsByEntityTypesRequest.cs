/*
 * Query message with no parameters of its own that asks GetChangesInsightsByEntityTypesUseCase for
 * per-type counts; the options pass through to BaseQuery.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Dtos;

namespace SeldeLia.DevKit.Tracking.UseCases.GetChangesInsightsByEntityTypes;

[DoNotLogQueryResult]
internal class GetChangesInsightsByEntityTypesRequest : BaseQuery<IEnumerable<GetChangesInsightsByEntityTypeDto>>
{
    public GetChangesInsightsByEntityTypesRequest(QueryOptions? options = null) : base(options)
    {
    }
}
