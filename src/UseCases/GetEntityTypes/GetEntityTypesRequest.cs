/*
 * Parameterless query message handled by GetEntityTypesUseCase; the options pass through to
 * BaseQuery.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Tracking.UseCases.GetEntityTypes;

[DoNotLogQueryResult]
internal class GetEntityTypesRequest : BaseQuery<IEnumerable<string>>
{
    public GetEntityTypesRequest(QueryOptions? options = null) : base(options)
    {
    }
}
