// Replaces the maker's framework: a module's registrations, written from how the tracking module calls them.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SeldeLia.DevKit.Application.Services;

namespace SeldeLia.DevKit.Application.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the MediatR request and notification handlers of the type's assembly.
    /// </summary>
    public static void RegisterHandlers(this IServiceCollection services, Type type)
    {
        services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(type.Assembly));
    }

    /// <summary>
    /// Registers what a module's classes need from the framework that nothing else registers.
    /// </summary>
    public static void RegisterBaseModule(this IServiceCollection services, Assembly assembly)
    {
        services.TryAddScoped<IRequestDispatcher, RequestDispatcher>();
    }
}
