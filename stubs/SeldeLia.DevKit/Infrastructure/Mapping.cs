// Replaces the maker's framework: the AutoMapper registration, written from how the tracking module calls it.
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Infrastructure.Mapping;

public static class MappingExtensions
{
    /// <summary>
    /// Registers AutoMapper with the profiles of T's assembly.
    /// </summary>
    public static void AddMappingProfileFromAssemblyContaining<T>(this IServiceCollection services)
    {
        services.AddAutoMapper(_ => { }, typeof(T).Assembly);
    }
}
