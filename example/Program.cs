// The host's part and no more: it registers what the tracking module needs from its host, loads the
// module, starts its recurring jobs and tells whether IChangeService is there to use.
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Tracking;
using SeldeLia.DevKit.Tracking.Services;

var services = new ServiceCollection();
services.AddLogging();
services.AddSingleton(new MongoDbSettings
{
    ConnectionString = Environment.GetEnvironmentVariable("MONGODB_CONNECTION_STRING") ?? "mongodb://127.0.0.1:27017",
    DatabaseName = "tracking"
});
services.AddSingleton<ISettingAccessorService>(new SettingAccessorService(new Settings
{
    Tracking = { Enabled = true, MaxRecordsPerEntity = 50, DaysRetentionLimit = 30 }
}));
services.AddSingleton<ICurrentUser>(new CurrentUserStandIn("example-user"));
services.AddSingleton<IUserAccessorService>(new UserDirectoryStandIn(new Dictionary<string, string>()));
services.AddHangfire(configuration => configuration.UseInMemoryStorage());

services.AddTrackingModule();

using var provider = services.BuildServiceProvider();
provider.UseTrackingModule();
provider.RunTrackingRecurringJobs();

using var scope = provider.CreateScope();
Console.WriteLine(scope.ServiceProvider.GetService<IChangeService>() is null
    ? "The tracking module is not licensed: IChangeService is not registered and no job was started."
    : "The tracking module is loaded: IChangeService is ready to use.");
