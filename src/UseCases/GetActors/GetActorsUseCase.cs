/*
 * Answers GetActorsRequest by reading the actor ids recorded for an entity from the change
 * repository. It pairs each id with the email that the user accessor service returns for it.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Tracking.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Tracking.UseCases.GetActors;

internal class GetActorsUseCase : BaseQueryHandler,
    IRequestHandler<GetActorsRequest, IEnumerable<GetActorDto>>
{
    private readonly IChangeRepository _changeRepository;
    private readonly IUserAccessorService _userAccessorService;

    public GetActorsUseCase(
        IMapper mapper,
        IChangeRepository changeRepository,
        IUserAccessorService userAccessorService,
        ILogger<GetActorsUseCase> logger) :
        base(mapper, logger)
    {
        _changeRepository = changeRepository;
        _userAccessorService = userAccessorService;
    }

    public async Task<IEnumerable<GetActorDto>> Handle(GetActorsRequest request, CancellationToken cancellationToken)
    {
        var actorIds = await _changeRepository.GetActors(request.EntityId);

        return await GetActors(actorIds);
    }

    /// <summary>
    /// Builds one DTO per id, in the repository's order, and awaits each email lookup in turn, so
    /// three ids mean three sequential service calls. An empty id list yields an empty list, and
    /// repeated ids yield repeated entries.
    /// </summary>
    private async Task<IEnumerable<GetActorDto>> GetActors(IEnumerable<string> actorIds)
    {
        var actors = new List<GetActorDto>();

        foreach (var actorId in actorIds)
        {
            var actor = new GetActorDto
            {
                ActorId = actorId,
                ActorEmail = await _userAccessorService.GetEmailByUserIdIfExists(actorId),
            };

            actors.Add(actor);
        }

        return actors;
    }
}
