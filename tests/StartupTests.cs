/*
 * Checks the module's startup against Hangfire's in-memory storage. With the host, a single daily
 * retention job is registered, and it purges old changes only while tracking is enabled. With a
 * bare service collection, the refused licence adds no registration and starts no job.
 */
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Driver;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Tracking.Infrastructure;

namespace SeldeLia.DevKit.Tracking.Tests;

public class StartupTests
{
    private readonly TrackingHost _host = new();

    [Fact]
    public async Task TheDailyRetentionJobPurgesChangesOlderThanTheLimit()
    {
        _host.Provider.RunTrackingRecurringJobs();
        using var connection = _host.Get<JobStorage>().GetConnection();
        var recurringJob = Assert.Single(connection.GetRecurringJobs());
        Assert.Equal("OldEntityChangesRemover", recurringJob.Id);
        Assert.Equal(Cron.Daily(), recurringJob.Cron);
        Assert.Equal(nameof(IOldChangesRemover.Remove), recurringJob.Job.Method.Name);

        var changes = _host.Get<TrackingDbContext>().Changes;
        // An untyped view of the same collection lets the test set CreationTime directly, which
        // Change.Create always sets to now.
        var documents = changes.Database.GetCollection<BsonDocument>(changes.CollectionNamespace.CollectionName);
        foreach (var (entityId, daysAgo) in new[] { ("order-31", 31), ("order-29", 29) })
        {
            var document = Change.Create(entityId, "CustomerOrder", "Old", "user-ana", 1, "{}").ToBsonDocument();
            // The two ages sit either side of the retention limit. The expected result drops the
            // 31-day change and keeps the 29-day one.
            document["CreationTime"] = DateTimeOffset.UtcNow.AddDays(-daysAgo).ToBsonDocument();
            await documents.InsertOneAsync(document);
        }
        await _host.Save(new CustomerOrder("order-new") { Status = "New" });

        async Task RunJob()
        {
            // Runs the job as Hangfire would, without a server. The stored type is resolved or
            // built from a new scope, and its method is invoked with the stored arguments.
            var job = ActivatorUtilities.GetServiceOrCreateInstance(_host.Provider.CreateScope().ServiceProvider, recurringJob.Job.Type);
            await (Task)recurringJob.Job.Method.Invoke(job, recurringJob.Job.Args.ToArray())!;
        }

        _host.Settings.Tracking.Enabled = false;
        await RunJob();
        // While tracking is disabled, the job removes nothing, so both old documents and the new
        // change remain.
        Assert.Equal(3, await documents.CountDocumentsAsync(new BsonDocument()));

        _host.Settings.Tracking.Enabled = true;
        await RunJob();
        Assert.Equal(["order-29", "order-new"],
            (await documents.Find(new BsonDocument()).ToListAsync()).Select(d => d["EntityId"].AsString).Order());
    }

    [Fact]
    public void WithTheLicenceRefusedTheModuleRegistersNothingAndStartsNoJob()
    {
        var services = new ServiceCollection();
        services.AddHangfire(configuration => configuration.UseInMemoryStorage());
        // The count is taken after Hangfire's own registrations, so anything the module added
        // would show as a difference.
        var registered = services.Count;

        services.AddTrackingModule();
        using var provider = services.BuildServiceProvider();
        provider.UseTrackingModule();
        provider.RunTrackingRecurringJobs();

        Assert.Equal(registered, services.Count);
        using var connection = provider.GetRequiredService<JobStorage>().GetConnection();
        Assert.Empty(connection.GetRecurringJobs());
    }
}
