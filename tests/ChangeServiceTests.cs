/*
 * Drives IChangeService through its listing, search and insight calls. Each test saves
 * CustomerOrder or Invoice instances through the host, which records their changes, and then reads
 * them back through the service. Each call returns a Result, which the tests unwrap through Value
 * or inspect for failure. xUnit builds a new class instance, and so a new TrackingHost, for each
 * test.
 */
using System.Resources;
using Newtonsoft.Json.Linq;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Tracking.Dtos;
using SeldeLia.DevKit.Tracking.Resources;
using SeldeLia.DevKit.Tracking.Services;

namespace SeldeLia.DevKit.Tracking.Tests;

public class ChangeServiceTests
{
    private readonly TrackingHost _host = new();
    private IChangeService Service => _host.Get<IChangeService>();

    [Fact]
    public async Task GetEntityTypesListsTheTypesInDisplayWords()
    {
        await _host.Save(new CustomerOrder("order-1") { Status = "New" });
        await _host.Save(new Invoice("invoice-1") { Total = 10 });

        var result = await Service.GetEntityTypes();

        Assert.True(result.IsSuccess);
        // Changes are stored under the class name, as the insights test shows with CustomerOrder,
        // but this list returns each type split into words. That is the form ToSpacedWords gives,
        // so CustomerOrder comes back as Customer Order.
        Assert.Equal(["Customer Order", "Invoice"], result.Value!.Order());
    }

    [Fact]
    public async Task GetChangeTitlesListsTheDistinctTitlesOfOneEntity()
    {
        var order = new CustomerOrder("order-1") { Status = "New" };
        await _host.Save(order, "Order Created");
        order.Status = "Paid";
        await _host.Save(order, "Order Paid");
        order.Status = "Refunded";
        // Reusing the title Order Paid shows that titles come back once each. The change to
        // order-2 shows that the list is scoped to the requested entity.
        await _host.Save(order, "Order Paid");
        await _host.Save(new CustomerOrder("order-2") { Status = "New" }, "Order Shipped");

        var result = await Service.GetChangeTitles("order-1");

        Assert.Equal(["Order Created", "Order Paid"], result.Value!.Order());
    }

    [Fact]
    public async Task GetActorsListsTheActorsOfOneEntityWithTheirEmails()
    {
        var order = new CustomerOrder("order-1") { Status = "New" };
        foreach (var actor in new[] { "user-ana", "user-bo", "user-cy", "user-ana", null, "" })
        {
            // Appending to Status makes every save differ from the one before. Without that, a
            // repeated save would record nothing, as the tracking tests show.
            order.Status += "!";
            await _host.Save(order, actorId: actor);
        }
        await _host.Save(new CustomerOrder("order-2") { Status = "New" }, actorId: "user-dan");

        var result = await Service.GetActors("order-1");

        // Only three distinct ids are expected. The repeated id collapses into one, the null and
        // empty saves add no further actor, and order-2's actor is left out. An actor the user
        // directory does not know keeps a null email.
        Assert.Equal([("user-ana", "ana@example.com"), ("user-bo", "bo@example.com"), ("user-cy", null)],
            result.Value!.Select(a => (a.ActorId, a.ActorEmail)).Order());
    }

    [Fact]
    public async Task SearchChangesFiltersPagesAndSorts()
    {
        var order = new CustomerOrder("order-1");
        // Four edits titled Order Edited are made by two actors, then a fifth change is titled
        // Order Closed, and an Invoice reuses the Edited title. Only statuses 1, 2 and 4 pass the
        // type, title and actor filters together.
        foreach (var (status, actor) in new[] { ("1", "user-ana"), ("2", "user-ana"), ("3", "user-bo"), ("4", "user-ana") })
        {
            order.Status = status;
            await _host.Save(order, "Order Edited", actor);
        }
        order.Status = "5";
        await _host.Save(order, "Order Closed");
        await _host.Save(new Invoice("invoice-1") { Total = 1 }, "Order Edited");
        // The filter values are taken from the service's own lists. This shows that a search
        // accepts the spaced display form of the type as its filter.
        var entityType = (await Service.GetEntityTypes()).Value!.Single(t => t == "Customer Order");
        var changeTitle = (await Service.GetChangeTitles("order-1")).Value!.Single(t => t == "Order Edited");

        async Task<SearchOutputDto<GetChangeDto>> Search(int pageNumber, SortOrder sortOrder) =>
            (await Service.SearchChanges(new SearchChangesInputDto
            {
                EntityType = entityType, ChangeTitle = changeTitle, Term = "ana@example.com",
                PageNumber = pageNumber, RecordsPerPage = 2, SortOrder = sortOrder
            })).Value!;

        var newest = await Search(1, SortOrder.Descending);
        var rest = await Search(2, SortOrder.Descending);
        var oldest = await Search(1, SortOrder.Ascending);

        // Three changes match, paged two at a time. Descending page 1 holds 4 and 2, page 2 holds
        // 1, and ascending page 1 starts at 1 and 2. TotalRecords counts all the matches, not just
        // one page.
        Assert.Equal(3, newest.TotalRecords);
        Assert.Equal(["4", "2"], newest.Items.Select(Status));
        Assert.Equal(["1"], rest.Items.Select(Status));
        Assert.Equal(["1", "2"], oldest.Items.Select(Status));
        Assert.All(newest.Items.Concat(rest.Items), item =>
        {
            Assert.Equal("ana@example.com", item.ActorEmail);
            Assert.Equal("Customer Order", item.EntityType);
            Assert.Equal("Order Edited", item.ChangeTitle);
        });
    }

    [Fact]
    public async Task GetChangesInsightsByEntityIdSummarisesOneEntity()
    {
        var order = new CustomerOrder("order-1") { Status = "New" };
        await _host.Save(order, "Order Created", "user-ana");
        order.Status = "Paid";
        await _host.Save(order, "Order Paid", "user-bo");
        order.Status = "Shipped";
        await _host.Save(order, "Order Shipped", "user-ana");
        order.Status = "Delivered";
        await _host.Save(order, "Order Delivered", null);
        await _host.Save(new CustomerOrder("order-2") { Status = "New" }, "Order Created", "user-cy");

        // Four changes of order-1 are counted, whatever actor each has. The two named actors give
        // ActorsCount 2, and order-2's change stays out of both counts.
        var insights = (await Service.GetChangesInsightsByEntityId("order-1")).Value!;

        Assert.Equal("Order Created", insights.FirstChange.ChangeTitle);
        Assert.Equal("Order Delivered", insights.LastChange.ChangeTitle);
        Assert.True(insights.FirstChange.CreationTime > DateTimeOffset.UtcNow.AddMinutes(-1));
        Assert.True(insights.FirstChange.CreationTime < insights.LastChange.CreationTime);
        Assert.Equal(4, insights.ChangesCount);
        Assert.Equal(2, insights.ActorsCount);
    }

    [Fact]
    public async Task GetChangesInsightsByEntityTypesCountsPerTypeMostEntitiesFirst()
    {
        await _host.Save(new Invoice("invoice-1") { Total = 1 });
        var order = new CustomerOrder("order-1") { Status = "New" };
        await _host.Save(order);
        order.Status = "Paid";
        await _host.Save(order);
        await _host.Save(new CustomerOrder("order-2") { Status = "New" });

        var insights = (await Service.GetChangesInsightsByEntityTypes()).Value!;

        // Saving order-1 twice and order-2 once gives CustomerOrder two entities and three
        // changes, against Invoice's one and one. The type with more entities comes first. Here
        // types keep their stored name, without spaces.
        Assert.Equal([("CustomerOrder", 2L, 3L), ("Invoice", 1L, 1L)],
            insights.Select(i => (i.EntityType, i.EntitiesCount, i.ChangesCount)));
    }

    [Fact]
    public async Task SearchTermWithoutEntityIdMatchesEntityIdActorIdOrPartOfTheTitle()
    {
        await _host.Save(new CustomerOrder("order-1") { Status = "New" }, "Order Paid", "user-ana");
        await _host.Save(new CustomerOrder("order-2") { Status = "New" }, "Refund (Partial)", "user-bo");
        await _host.Save(new Invoice("invoice-1") { Total = 1 }, "Invoice Sent", "user-cy");

        async Task<IEnumerable<string>> Matches(string term) =>
            (await Service.SearchChanges(new SearchChangesInputDto { Term = term })).Value!.Items.Select(c => c.EntityId);

        // Without an EntityId, the term finds an entity id, an actor id or part of a title, and
        // title matching ignores case (ORDER PA finds Order Paid). The cases d(P and . are matched
        // as literal text, so the parenthesis is no group and the dot finds nothing.
        Assert.Equal(["invoice-1"], await Matches("invoice-1"));
        Assert.Equal(["order-2"], await Matches("user-bo"));
        Assert.Equal(["order-1"], await Matches("ORDER PA"));
        Assert.Equal(["order-2"], await Matches("d(P"));
        Assert.Empty(await Matches("."));
    }

    [Fact]
    public async Task SearchTermWithEntityIdMatchesInsideItsChangeItems()
    {
        var order = new CustomerOrder("order-1") { Status = "New", Address = { City = "Oslo" } };
        await _host.Save(order, "Order Created");
        order.Status = "Paid";
        await _host.Save(order, "Order Paid");
        await _host.Save(new CustomerOrder("order-2") { Status = "New", Address = { City = "Oslo" } });

        async Task<IEnumerable<string>> Matches(string term) =>
            (await Service.SearchChanges(new SearchChangesInputDto { EntityId = "order-1", Term = term }))
            .Value!.Items.Select(c => c.ChangeTitle).Order();

        // With an EntityId, the term is searched inside that entity's change items. City appears
        // only in the first change, which added Address.City. New appears in both changes, once as
        // the added value and once as the old value. Paid appears only in the second change.
        Assert.Equal(["Order Created"], await Matches("City"));
        Assert.Equal(["Order Created", "Order Paid"], await Matches("New"));
        Assert.Equal(["Order Paid"], await Matches("Paid"));
    }

    [Fact]
    public async Task SearchDatesBoundTheResultsInclusively()
    {
        var order = new CustomerOrder("order-1");
        foreach (var status in new[] { "1", "2", "3", "4" })
        {
            order.Status = status;
            await _host.Save(order);
        }
        // An empty input keeps SortOrder at Ascending, the enum's first value, so all lists the
        // changes oldest first. Items 1 and 2 are therefore statuses 2 and 3.
        var all = (await Service.SearchChanges(new SearchChangesInputDto())).Value!.Items.ToList();

        var bounded = (await Service.SearchChanges(new SearchChangesInputDto
        {
            FromDateTime = all[1].CreationTime.UtcDateTime, ToDateTime = all[2].CreationTime.UtcDateTime
        })).Value!;

        // Each bound is exactly the time of a change, and both of those changes are kept, so
        // FromDateTime and ToDateTime are inclusive.
        Assert.Equal(["2", "3"], bounded.Items.Select(Status));
    }

    [Fact]
    public async Task InsightsOfAnEntityWithoutChangesFailWithTheNotFoundMessage()
    {
        await _host.Save(new CustomerOrder("order-1") { Status = "New" });

        // order-9 has no changes, so the call fails. RequestDispatcher puts the exception's
        // message into the Result. That message is CoreResource's Record_Not_Found text, filled
        // with the Change resource name and then the id.
        var result = await Service.GetChangesInsightsByEntityId("order-9");

        Assert.False(result.IsSuccess);
        var format = new ResourceManager(typeof(CoreResource)).GetString("Record_Not_Found")!;
        Assert.Equal(string.Format(format, TrackingResource.Change, "order-9"), result.Message);
    }

    /// <summary>
    /// Tests tell changes apart by the Status field read from each change's JSON snapshot.
    /// </summary>
    private static string Status(GetChangeDto change) => JObject.Parse(change.Snapshot)["Status"]!.ToString();
}
