/*
 * Query message that carries the entity id whose change titles GetChangeTitlesUseCase returns; the
 * options go to BaseQuery as given.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Tracking.UseCases.GetChangeTitles;

[DoNotLogQueryResult]
internal class GetChangeTitlesRequest : BaseQuery<IEnumerable<string>>
{
    public GetChangeTitlesRequest(string entityId, QueryOptions? options = null) : base(options)
    {
        EntityId = entityId;
    }

    public string EntityId { get; }
}
