/*
 * Produces one row per entity type stored in the change repository. Each row holds that type's
 * entity count and change count, and the rows come back ordered by entity count.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Tracking.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Tracking.UseCases.GetChangesInsightsByEntityTypes;

internal class GetChangesInsightsByEntityTypesUseCase : BaseQueryHandler, IRequestHandler<GetChangesInsightsByEntityTypesRequest, IEnumerable<GetChangesInsightsByEntityTypeDto>>
{
    private readonly IChangeRepository _changeRepository;

    public GetChangesInsightsByEntityTypesUseCase(
        IMapper mapper,
        IChangeRepository changeRepository,
        ILogger<GetChangesInsightsByEntityTypesUseCase> logger) :
        base(mapper, logger)
    {
        _changeRepository = changeRepository;
    }

    public async Task<IEnumerable<GetChangesInsightsByEntityTypeDto>> Handle(
        GetChangesInsightsByEntityTypesRequest request, CancellationToken cancellationToken)
    {
        var insightsDto = new List<GetChangesInsightsByEntityTypeDto>();
        var entityTypes = await _changeRepository.GetEntityTypes();

        // Each type costs two sequential repository calls, so four types mean nine calls in total,
        // counting GetEntityTypes.
        foreach (var entityType in entityTypes)
        {
            var entityCount = await _changeRepository.EntitiesCount(entityType);
            var changesCount = await _changeRepository.ChangesCount("", entityType, "", "", "");

            insightsDto.Add(new GetChangesInsightsByEntityTypeDto { EntityType = entityType, EntitiesCount = entityCount, ChangesCount = changesCount });
        }

        // Puts the highest entity count first. OrderByDescending is stable, so equal counts keep
        // the repository order: counts 3, 7 and 3 for A, B and C give B, A, C.
        return insightsDto.OrderByDescending(i => i.EntitiesCount).ToList();
    }
}
