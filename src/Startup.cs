/*
 * Wires the tracking module into dependency injection. AddTrackingModule checks the license first
 * and, only if it passes, registers the handlers, the data context, the repository, the old-change
 * remover, the change service, mapping profiles and validators from this assembly.
 * RunTrackingRecurringJobs runs later on the built provider and schedules the remover as a daily
 * Hangfire job when it was registered.
 */
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Infrastructure.Services.LicenseValidator;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Tracking.Infrastructure;
using SeldeLia.DevKit.Tracking.Services;
using FluentValidation;
using Hangfire;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Tracking;

public static class Startup
{
    public static void AddTrackingModule(
        this IServiceCollection services)
    {
        // On a failed check nothing below runs, so none of the module's services end up in the
        // container.
        if (!LicenseValidatorService.ValidateLicense(services, LicensedFeatureNumber.Tracking, nameof(Tracking)))
            return;

        services.RegisterHandlers(typeof(Startup));
        services.AddMongoDbContext();
        services.AddDomainServices();
        services.AddApplicationServices();
        services.AddMappingProfileFromAssemblyContaining<MappingProfile>();
        services.RegisterBaseModule(typeof(Startup).Assembly);
        services.AddValidatorsFromAssembly(typeof(Startup).Assembly);
    }

    public static void UseTrackingModule(this IServiceProvider serviceProvider)
    {
        ArgumentNullException.ThrowIfNull(serviceProvider);
    }

    private static void AddMongoDbContext(this IServiceCollection services)
    {
        services
            .AddScoped<TrackingDbContext>();
    }

    public static void AddDomainServices(this IServiceCollection services)
    {
        // Scoped registrations give one repository and one remover per DI scope.
        services.AddScoped<IChangeRepository, ChangeRepository>();
        services.AddScoped<IOldChangesRemover, OldEntityChangesRemover>();
    }

    public static void AddApplicationServices(this IServiceCollection services)
    {
        services.AddScoped<IChangeService, ChangeService>();
    }

    public static void RunTrackingRecurringJobs(this IServiceProvider services)
    {
        // A scope is created because the remover is registered as scoped.
        using var scope = services.CreateScope();

        var recurringJobManager = scope.ServiceProvider.GetRequiredService<IRecurringJobManager>();
        // Uses GetService, so if the license check skipped registration no job is registered.
        var oldChangesRemover = scope.ServiceProvider.GetService<IOldChangesRemover>();
        if (oldChangesRemover is null)
            return;

        // AddOrUpdate with an existing id replaces that job, so calling this at every startup does
        // not add duplicates. The id is the runtime type name, which is OldEntityChangesRemover
        // with the registration above.
        recurringJobManager.AddOrUpdate(
            oldChangesRemover.GetType().Name,
            () => oldChangesRemover.Remove(),
            Cron.Daily());
    }
}
