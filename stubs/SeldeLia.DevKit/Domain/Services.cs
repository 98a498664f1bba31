// Replaces the maker's framework: the repository contract, written from how the tracking module uses it.
namespace SeldeLia.DevKit.Domain.Services;

public interface IBaseRepository<in T>
{
    Task AddAsync(T entity);
}
