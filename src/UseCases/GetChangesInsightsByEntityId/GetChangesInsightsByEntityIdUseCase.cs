/*
 * Builds a summary for one entity from four repository calls: its first and last change, both
 * mapped to GetChangeDto, plus its change count and actor count.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Tracking.Dtos;
using SeldeLia.DevKit.Tracking.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Tracking.UseCases.GetChangesInsightsByEntityId;

internal class GetChangesInsightsByEntityIdUseCase : BaseQueryHandler, IRequestHandler<GetChangesInsightsByEntityIdRequest, GetChangesInsightsByEntityIdDto>
{
    private readonly IChangeRepository _changeRepository;

    public GetChangesInsightsByEntityIdUseCase(
        IMapper mapper,
        IChangeRepository changeRepository,
        ILogger<GetChangesInsightsByEntityIdUseCase> logger) :
        base(mapper, logger)
    {
        _changeRepository = changeRepository;
    }

    public async Task<GetChangesInsightsByEntityIdDto> Handle(GetChangesInsightsByEntityIdRequest request, CancellationToken cancellationToken)
    {
        var firstChange = await _changeRepository.GetFirstChange(request.EntityId);
        // A missing first change ends the query with the ChangeNotFound exception before the other
        // three repository calls run.
        if (firstChange == null)
            throw TrackingExceptions.ChangeNotFound(request.EntityId);

        var lastChange = await _changeRepository.GetLastChange(request.EntityId);
        return new GetChangesInsightsByEntityIdDto
        {
            FirstChange = _mapper.Map<GetChangeDto>(firstChange),
            LastChange = _mapper.Map<GetChangeDto>(lastChange),
            ChangesCount = await _changeRepository.ChangesCount(request.EntityId, "", "", "", ""),
            ActorsCount = await _changeRepository.ActorsCount(request.EntityId),
        };
    }
}
