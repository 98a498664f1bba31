/*
 * Summary shapes for change history: counts plus the first and last change of one entity, both
 * preset to empty DTOs, and entity and change counts per entity type.
 */
namespace SeldeLia.DevKit.Tracking.Dtos;

public class GetChangesInsightsByEntityIdDto
{
    public GetChangesInsightsByEntityIdDto()
    {
        FirstChange = new GetChangeDto();
        LastChange = new GetChangeDto();
    }
    
    public long ChangesCount { get; set; }
    public long ActorsCount { get; set; }
    public GetChangeDto FirstChange { get; set; }
    public GetChangeDto LastChange { get; set; }
}

public class GetChangesInsightsByEntityTypeDto
{
    public string? EntityType { get; set; }
    public long EntitiesCount { get; set; }
    public long ChangesCount { get; set; }
}
