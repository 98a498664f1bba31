/*
 * Query message that carries the entity id whose actors GetActorsUseCase lists; the options are
 * passed to BaseQuery unchanged.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Dtos;

namespace SeldeLia.DevKit.Tracking.UseCases.GetActors;

[DoNotLogQueryResult]
internal class GetActorsRequest : BaseQuery<IEnumerable<GetActorDto>>
{
    public GetActorsRequest(string entityId, QueryOptions? options = null) : base(options)
    {
        EntityId = entityId;
    }

    public string EntityId { get; }
}
