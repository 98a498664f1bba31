// Replaces the maker's framework: the shared DTOs, written from how the tracking module uses them.
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Contracts.Dtos;

public class GetEntityDto
{
    public string Id { get; set; } = null!;
    public DateTimeOffset CreationTime { get; set; }
}

public class SearchInputDto
{
    public string? Term { get; set; }
    /// <summary>
    /// Pages start at 1.
    /// </summary>
    public int PageNumber { get; set; } = 1;
    public int RecordsPerPage { get; set; } = 20;
    public SortOrder SortOrder { get; set; }
    public DateTime? FromDateTime { get; set; }
    public DateTime? ToDateTime { get; set; }
}

public class SearchOutputDto<T>
{
    public long TotalRecords { get; set; }
    public IEnumerable<T> Items { get; set; } = [];
}
