/*
 * Handles GetChangeTitlesRequest by reading the entity's change titles from the repository and
 * returning each one passed through ToSpacedWords.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Tracking.Domain;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Tracking.UseCases.GetChangeTitles;

internal class GetChangeTitlesUseCase : BaseQueryHandler, IRequestHandler<GetChangeTitlesRequest, IEnumerable<string>>
{
    private readonly IChangeRepository _changeRepository;

    public GetChangeTitlesUseCase(
        IMapper mapper,
        IChangeRepository changeRepository,
        ILogger<GetChangeTitlesUseCase> logger) :
        base(mapper, logger)
    {
        _changeRepository = changeRepository;
    }

    public async Task<IEnumerable<string>> Handle(
        GetChangeTitlesRequest request, CancellationToken cancellationToken)
    {
        var res = await _changeRepository.GetChangeTitles(request.EntityId);

        // Copies the titles into a new list in the repository's order, one output per title, so
        // five stored titles give five converted strings. No deduplication or sorting happens
        // here.
        var changeTitles = new List<string>();
        foreach (var changeTitle in res)
        {
            changeTitles.Add(changeTitle.ToSpacedWords());
        }

        return changeTitles;
    }
}
