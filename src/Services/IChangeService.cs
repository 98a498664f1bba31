/*
 * Service contract over the same change queries as the repository. It wraps every result in Result
 * and returns DTOs instead of Change entities. Search filters arrive in one input DTO and come
 * back as a SearchOutputDto of GetChangeDto.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Dtos;

namespace SeldeLia.DevKit.Tracking.Services;

public interface IChangeService
{
    Task<Result<IEnumerable<string>>> GetEntityTypes();
    Task<Result<IEnumerable<string>>> GetChangeTitles(string entityId);
    Task<Result<SearchOutputDto<GetChangeDto>>> SearchChanges(SearchChangesInputDto input);
    Task<Result<IEnumerable<GetChangesInsightsByEntityTypeDto>>> GetChangesInsightsByEntityTypes();
    Task<Result<GetChangesInsightsByEntityIdDto>> GetChangesInsightsByEntityId(string entityId);
    Task<Result<IEnumerable<GetActorDto>>> GetActors(string entityId);
}
