/*
 * Returns the entity type names stored in the change repository, each passed through
 * ToSpacedWords.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Tracking.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Tracking.UseCases.GetEntityTypes;

internal class GetEntityTypesUseCase : BaseQueryHandler, IRequestHandler<GetEntityTypesRequest, IEnumerable<string>>
{
    private readonly IChangeRepository _changeRepository;

    public GetEntityTypesUseCase(
        IMapper mapper,
        IChangeRepository changeRepository,
        ILogger<GetEntityTypesUseCase> logger) :
        base(mapper, logger)
    {
        _changeRepository = changeRepository;
    }

    public async Task<IEnumerable<string>> Handle(
        GetEntityTypesRequest request, CancellationToken cancellationToken)
    {
        var res = await _changeRepository.GetEntityTypes();

        // Keeps the repository order, with one output per name.
        // GetChangesInsightsByEntityTypesUseCase skips this step and returns the names exactly as
        // stored.
        var entityTypes = new List<string>();
        foreach (var entityType in res)
        {
            entityTypes.Add(entityType.ToSpacedWords());
        }

        return entityTypes;
    }
}
