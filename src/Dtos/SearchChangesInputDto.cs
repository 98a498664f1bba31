/*
 * Search input extended with optional filters on entity id, entity type, actor and change title.
 */
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Tracking.Dtos;

public class SearchChangesInputDto : SearchInputDto
{
    public string? EntityId { get; set; }
    public string? EntityType { get; set; }
    public string? ActorId { get; set; }
    public string? ChangeTitle { get; set; }
}
