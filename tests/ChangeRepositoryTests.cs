/*
 * Checks that the change repository stores changes and reads them back. Two changes of one entity
 * are added a few milliseconds apart. The first and last lookups must then return them with their
 * title, actor, version, id, creation time and change items as they were saved.
 */
using SeldeLia.DevKit.Tracking.Domain;

namespace SeldeLia.DevKit.Tracking.Tests;

public class ChangeRepositoryTests
{
    private readonly TrackingHost _host = new();

    [Fact]
    public async Task StoresAChangeAndReadsTheLastOneBack()
    {
        var repository = _host.Get<IChangeRepository>();
        var first = Change.Create("order-1", "CustomerOrder", "Created", "user-ana", 1, "{}");
        first.SetChangeItems([ChangeItem.Create("Status", null!, "New", ChangeType.Added)]);
        await repository.AddAsync(first);
        // The pause keeps the two creation times apart, so the first and last lookups cannot tie.
        await Task.Delay(5);
        await repository.AddAsync(Change.Create("order-1", "CustomerOrder", "Paid", "user-bo", 2, "{\"Status\":\"Paid\"}"));

        var last = await repository.GetLastChange("order-1");

        Assert.NotNull(last);
        Assert.Equal("Paid", last.ChangeTitle);
        Assert.Equal("user-bo", last.ActorId);
        Assert.Equal(2, last.Version);
        var stored = (await repository.GetFirstChange("order-1"))!;
        Assert.Equal(first.Id, stored.Id);
        Assert.Equal(first.CreationTime.ToUnixTimeMilliseconds(), stored.CreationTime.ToUnixTimeMilliseconds());
        Assert.Equal(ChangeItem.Create("Status", null!, "New", ChangeType.Added), Assert.Single(stored.ChangeItems));
    }
}
