/*
 * Checks how saving an entity through the host becomes stored changes. It covers what a first save
 * and a later edit record, which saves are skipped, and how the per-entity cap trims older
 * history. The results are read back through the repository.
 */
using Newtonsoft.Json.Linq;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Tracking.Domain;

namespace SeldeLia.DevKit.Tracking.Tests;

public class ChangeTrackingTests
{
    private readonly TrackingHost _host = new();

    [Fact]
    public async Task RecordsEachChangedSnapshotWithItsFieldChanges()
    {
        var repository = _host.Get<IChangeRepository>();
        var order = new CustomerOrder("order-1")
        {
            Status = "New", Note = "call first", Address = { City = "Oslo" }, Lines = ["tea", "cake"]
        };

        await _host.Save(order);
        var created = (await repository.GetLastChange("order-1"))!;

        // With no title, the change is stored as UnknownChange. A given title is stored with its
        // spaces removed, so Order Paid becomes OrderPaid.
        Assert.Equal("UnknownChange", created.ChangeTitle);
        Assert.Equal("CustomerOrder", created.EntityType);
        Assert.Equal("user-ana", created.ActorId);
        // A first save lists every value as Added. Nested members appear as dotted paths and list
        // entries by their index.
        Assert.Equal(["Address.City", "Id", "Lines[0]", "Lines[1]", "Note", "Status"],
            created.ChangeItems.Select(i => i.PropertyName).Order());
        Assert.All(created.ChangeItems, item => Assert.Equal(ChangeType.Added, item.ChangeType));

        order.Status = "Paid";
        order.Note = null;
        order.Address.City = "Bergen";
        order.Lines[1] = "pie";
        await _host.Save(order, "Order Paid", "user-bo");
        var paid = (await repository.GetLastChange("order-1"))!;

        Assert.Equal("OrderPaid", paid.ChangeTitle);
        Assert.Equal("user-bo", paid.ActorId);
        Assert.Equal("Paid", JObject.Parse(paid.Snapshot)["Status"]!.ToString());
        // Setting Note to null records Removed with a null new value. Lines[0] is unchanged, so it
        // has no item.
        Assert.Equal(
        [
            ChangeItem.Create("Address.City", "Oslo", "Bergen", ChangeType.Edited),
            ChangeItem.Create("Lines[1]", "cake", "pie", ChangeType.Edited),
            ChangeItem.Create("Note", "call first", null!, ChangeType.Removed),
            ChangeItem.Create("Status", "New", "Paid", ChangeType.Edited)
        ], paid.ChangeItems.OrderBy(i => i.PropertyName));
    }

    [Fact]
    public async Task StoresNothingUnchangedOrDisabledAndKeepsTheCap()
    {
        var repository = _host.Get<IChangeRepository>();
        _host.Settings.Tracking.MaxRecordsPerEntity = 2;
        var order = new CustomerOrder("order-2") { Status = "1" };

        await _host.Save(order);
        await _host.Save(order);
        // The second save changes nothing, so no change is stored for it and the count stays at 1.
        Assert.Equal(1, await repository.ChangesCount("order-2"));

        _host.Settings.Tracking.Enabled = false;
        order.Status = "2";
        await _host.Save(order);
        // While tracking is disabled, the edit to status 2 is not recorded.
        Assert.Equal(1, await repository.ChangesCount("order-2"));

        _host.Settings.Tracking.Enabled = true;
        foreach (var status in new[] { "3", "4", "5", "6" })
        {
            order.Status = status;
            await _host.Save(order);
        }

        var kept = await repository.Search("order-2", null, null, null, null, 1, 10, SortOrder.Ascending, null, null);
        // With the cap at 2, four more changes leave only the newest two, 5 and 6. The earlier
        // change and statuses 3 and 4 are gone.
        Assert.Equal(["5", "6"], kept.Select(c => JObject.Parse(c.Snapshot)["Status"]!.ToString()));
    }
}
