/*
 * Read-side shape of a Change plus an ActorEmail, which Change lacks and the shown mapping profile
 * does not fill; ChangeItems is preset to an empty list.
 */
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Tracking.Dtos;

public class GetChangeDto : GetEntityDto
{
    public GetChangeDto()
    {
        ChangeItems = new List<GetChangeItemDto>();
    }

    public string EntityId { get; set; } = null!;
    public string EntityType { get; set; } = null!;
    public string ChangeTitle { get; set; } = null!;
    public string ActorId { get; set; } = null!;
    public string ActorEmail { get; set; } = null!;
    public  int Version { get; set; }
    public IEnumerable<GetChangeItemDto> ChangeItems { get; set; }
    public string Snapshot { get; set; } = null!;
}
