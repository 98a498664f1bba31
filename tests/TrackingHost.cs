using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using FluentValidation;
using Hangfire;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Tracking.Infrastructure;

namespace SeldeLia.DevKit.Tracking.Tests;

/// <summary>
/// Does the host's part for the tests: one stubs/mongo/server.py for the whole run, and for each
/// test class instance its own database and the provider built as a host builds it.
/// </summary>
public sealed class TrackingHost
{
    private static readonly Lazy<int> ServerPort = new(StartServer);

    public TrackingHost()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(new MongoDbSettings
        {
            ConnectionString = $"mongodb://127.0.0.1:{ServerPort.Value}",
            DatabaseName = "tracking_" + Guid.NewGuid().ToString("N")
        });
        services.AddSingleton<ISettingAccessorService>(new SettingAccessorService(Settings));
        services.AddSingleton<ICurrentUser>(CurrentUser);
        services.AddSingleton<IUserAccessorService>(new UserDirectoryStandIn(Emails));
        services.AddHangfire(configuration => configuration.UseInMemoryStorage());

        services.AddTrackingModule();

        // The licence stand-in refuses, so AddTrackingModule registered nothing. The tests begin
        // behind the check with the registrations that it makes after the check.
        services.RegisterHandlers(typeof(Startup));
        services.AddScoped<TrackingDbContext>();
        services.AddDomainServices();
        services.AddApplicationServices();
        services.AddMappingProfileFromAssemblyContaining<MappingProfile>();
        services.RegisterBaseModule(typeof(Startup).Assembly);
        services.AddValidatorsFromAssembly(typeof(Startup).Assembly);
        Provider = services.BuildServiceProvider();
    }

    public static readonly Dictionary<string, string> Emails = new()
    {
        ["user-ana"] = "ana@example.com",
        ["user-bo"] = "bo@example.com"
    };

    public Settings Settings { get; } = new()
    {
        Tracking = { Enabled = true, MaxRecordsPerEntity = 50, DaysRetentionLimit = 30 }
    };

    public CurrentUserStandIn CurrentUser { get; } = new("user-ana");
    public IServiceProvider Provider { get; }

    public T Get<T>() where T : notnull => Provider.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Publishes a saved aggregate as a host does. Stored times have millisecond precision, so
    /// each save waits a few milliseconds to keep the order of the changes.
    /// </summary>
    public async Task Save(AggregateRoot aggregate, string? changeTitle = null, string? actorId = "user-ana")
    {
        CurrentUser.UserId = actorId;
        await Get<IMediator>().Publish(new EntityChangedEvent<AggregateRoot>(aggregate, changeTitle));
        await Task.Delay(5);
    }

    private static int StartServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "stubs", "mongo", "server.py")))
            directory = directory.Parent!;
        var server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            [Path.Combine(directory.FullName, "stubs", "mongo", "server.py"), port.ToString()])
        {
            RedirectStandardOutput = true
        })!;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => server.Kill();
        server.StandardOutput.ReadLine();
        return port;
    }
}

public class CustomerOrder : AggregateRoot
{
    public CustomerOrder(string id)
    {
        Id = id;
    }

    public string? Status { get; set; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Note { get; set; }
    public Address Address { get; set; } = new();
    public List<string> Lines { get; set; } = [];
}

public class Address
{
    public string? City { get; set; }
}

public class Invoice : AggregateRoot
{
    public Invoice(string id)
    {
        Id = id;
    }

    public decimal Total { get; set; }
}
