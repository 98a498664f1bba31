/*
 * Runs a paged change search. It first resolves the free-text term, so that an email-shaped term
 * becomes the matching user id. The repository then returns one page and a total count under the
 * same filters, and each mapped change is given its actor's email.
 */
using AutoMapper;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Tracking.Dtos;
using MediatR;
using Microsoft.Extensions.Logging;

namespace SeldeLia.DevKit.Tracking.UseCases.SearchChanges;

internal class SearchChangesUseCase : BaseQueryHandler, IRequestHandler<SearchChangesRequest, SearchOutputDto<GetChangeDto>>
{
    private readonly IChangeRepository _changeRepository;
    private readonly IUserAccessorService _userAccessorService;

    public SearchChangesUseCase(
        IChangeRepository changeRepository,
        IMapper mapper,
        IUserAccessorService userAccessorService,
        ILogger<SearchChangesUseCase> logger)
        : base(mapper, logger)
    {
        _changeRepository = changeRepository;
        _userAccessorService = userAccessorService;
    }

    public async Task<SearchOutputDto<GetChangeDto>> Handle(SearchChangesRequest request, CancellationToken cancellationToken)
    {
        var term = await ReplaceSearchedActorEmailWithActorId(request.Term);

        // Search and ChangesCount receive identical filters, including the resolved term, so the
        // page and the total are computed against the same criteria.
        var tracks = await _changeRepository.Search(request.EntityId, request.EntityType, request.ActorId,
            request.ChangeTitle, term, request.PageNumber,
            request.RecordsPerPage, request.SortOrder, request.FromDateTime, request.ToDateTime);
        var totalRecords = await _changeRepository.ChangesCount(request.EntityId, request.EntityType, request.ActorId, request.ChangeTitle, term, request.FromDateTime, request.ToDateTime);
        var tracksDto = _mapper.Map<IEnumerable<GetChangeDto>>(tracks);

        // AutoMapper materializes the mapped sequence into a list, so the emails set here stay on
        // the returned items. There is one lookup per item, each awaited in turn.
        foreach (var dto in tracksDto)
        {
            dto.ActorEmail = await _userAccessorService.GetEmailByUserIdIfExists(dto.ActorId);
        }

        return new SearchOutputDto<GetChangeDto> { TotalRecords = totalRecords, Items = tracksDto };
    }

    /// <summary>
    /// A term that IsNullOrEmptyOrWhiteSpace reports as blank becomes string.Empty, and any other
    /// term is trimmed. An email-shaped term is replaced by the user id the service finds for it.
    /// An email with no match comes back as the trimmed email, and a non-email term comes back
    /// trimmed.
    /// </summary>
    private async Task<string> ReplaceSearchedActorEmailWithActorId(string term)
    {
        if (term.IsNullOrEmptyOrWhiteSpace())
            return string.Empty;

        term = term.Trim();

        if (!InputValidator.IsValidEmail(term))
            return term;

        var userIdRes = await _userAccessorService.GetUserIdByEmailIfExists(term);

        if (!userIdRes.IsNullOrEmptyOrWhiteSpace())
            term = userIdRes;

        return term;
    }
}
