/*
 * Exercises the operation endpoints with its own signed-in clients instead of the shared test
 * base: create, read, edit and delete with consumed drugs, search with filters and included ids,
 * and clearing the lock under different users and permissions. The database is read through the
 * factory to confirm the stored drug rows and lock flag.
 */
using System.Net;
using System.Net.Http.Json;
using HealthyPlusCore.Enums.Table;
using HealthyPlusModel.OperationSection;
using Xunit;

namespace ClinicServer.Tests;

[Collection("api")]
public class OperationTests(ApiFactory factory)
{
    private static async Task<int> Insert(HttpClient client, object operation) =>
        (await (await client.PostAsJsonAsync("/Operation/insert", operation)).Json()).GetProperty("operationId").GetInt32();

    [Fact]
    public async Task Crud_KeepsTheDrugsTheOperationConsumes()
    {
        var client = await factory.SignIn();
        // Two drug lines, so the edit below can show that a line missing from the edited list is
        // removed.
        var drugs = new[] { new { drugId = 5, drugUnitId = 1, quantity = 2m }, new { drugId = 6, drugUnitId = 1, quantity = 1m } };
        var id = await Insert(client, new { name = "Peel", operationCategoryId = 1, price = 300, defaultDuration = 30, operationDrugs = drugs });
        var got = await (await client.GetAsync($"/Operation/getbyid/{id}")).Json();
        Assert.Equal(30, got.GetProperty("defaultDuration").GetInt32());
        var drugId = got.GetProperty("operationDrugs")[0].GetProperty("operationDrugId").GetInt32();

        // Only the first drug line is sent, with its id and a quantity of 3.
        var edited = new { operationId = id, name = "Deep peel", operationCategoryId = 1, price = 350, operationDrugs = new[] { new { operationDrugId = drugId, drugId = 5, drugUnitId = 1, quantity = 3m } } };
        Assert.Equal("Deep peel", (await (await client.PutAsJsonAsync("/Operation/edit", edited)).Json()).GetProperty("name").GetString());
        // Single proves the second drug line was dropped and the kept one was updated in place.
        Assert.Equal(3m, factory.Db(db => db.Set<OperationDrug>().Single(d => d.OperationId == id).Quantity));

        (await client.DeleteAsync($"/Operation/delete/{id}")).EnsureSuccessStatusCode();
        Assert.Equal(0, factory.Db(db => db.Set<OperationDrug>().Count(d => d.OperationId == id)));
    }

    [Fact]
    public async Task Search_FiltersByNameAndCategory_AndSearchByTermAddsIncludedIds()
    {
        var client = await factory.SignIn();
        // A per-run tag keeps these names apart from operations made by other tests.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var laserId = await Insert(client, new { name = "Laser " + tag, operationCategoryId = 7 });
        await Insert(client, new { name = "Laser " + tag + " face", operationCategoryId = 8 });
        var otherId = await Insert(client, new { name = "Other" + tag, operationCategoryId = 7 });

        var page = await (await client.PostAsJsonAsync("/Operation/Search", new { name = "laser " + tag, operationCategoryId = 7 })).Json();
        Assert.Equal(1, page.GetProperty("total").GetInt32());
        // The lower-case name still matches, and the category filter leaves out the "face"
        // operation in category 8.
        Assert.Equal(laserId, page.GetProperty("data")[0].GetProperty("operationId").GetInt32());
        // Both laser names match the term, and includeIds adds the third operation, whose name
        // does not match.
        Assert.Equal(3, (await (await client.GetAsync($"/Operation/SearchByTerm?term=LASER {tag}&includeIds={otherId}")).Json()).GetArrayLength());
        Assert.Equal(2, (await (await client.GetAsync($"/Operation/SearchByTerm?term=laser {tag}")).Json()).GetArrayLength());
    }

    [Fact]
    public async Task RemoveLock_ClearsTheLock_AndIsRefusedWithoutPermissionOrOperation()
    {
        var client = await factory.SignIn();
        var id = await Insert(client, new { name = "Locked", operationCategoryId = 1, isLock = true });
        Assert.True((await (await client.GetAsync($"/Operation/RemoveLock/{id}")).Json()).GetBoolean());
        Assert.False(factory.Db(db => db.Set<Operation>().Single(o => o.OperationId == id).IsLock));
        // An unknown operation id is refused with 400, not 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Operation/RemoveLock/999999")).StatusCode);

        factory.CreateUser("op-foreign", "pass", true, (PartTypeEnum.Operation, PermissionTypeEnum.Admin));
        // A user with admin permission on operations is still refused for this operation.
        Assert.Equal(HttpStatusCode.BadRequest, (await (await factory.SignIn("op-foreign", "pass")).GetAsync($"/Operation/RemoveLock/{id}")).StatusCode);

        factory.CreateUser("op-viewer", "pass", false, (PartTypeEnum.Operation, PermissionTypeEnum.View));
        var viewer = await factory.SignIn("op-viewer", "pass");
        // A view-only user may not clear the lock or insert an operation.
        Assert.False((await viewer.GetAsync($"/Operation/RemoveLock/{id}")).IsSuccessStatusCode);
        Assert.False((await viewer.PostAsJsonAsync("/Operation/insert", new { name = "x" })).IsSuccessStatusCode);
    }
}
