/*
 * Checks what the event handlers do when employees and grants are written straight through the
 * repositories. A new grant copies the employee's fields and takes a version stamp from the
 * employee's creation time. A grant for an unknown employee fails. Employee edits reach every
 * grant in the tenant, and deleting the employee removes them. Each grant change is published as
 * an event object and recounted on its device. Every test starts its own FaceTestApp and disposes
 * it through await using, so no state is shared between tests.
 */
using Volo.Abp.Domain.Entities;
using Zalvotia.Ics.Face.Authorizations;
using Zalvotia.Ics.Face.Authorizations.Etos;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.OrganizationUnit.Employees;

namespace Zalvotia.Ics.Face.Tests;

// Employees and grants are written by other modules through the repositories; the handlers react to those writes.
public class HandlerTests
{
    /// <summary>
    /// Versions are compared at whole-second precision, so 12:00:00.100 and 12:00:00.900 both map
    /// to the same Unix second.
    /// </summary>
    private static long Seconds(DateTime time) => new DateTimeOffset(time).ToUnixTimeSeconds();

    /// <summary>
    /// Only EmployeeId and ClientId are set, so every other field on the stored grant has to come
    /// from the handlers.
    /// </summary>
    private static Task<FaceEmployeeAuthorization> GrantAsync(FaceTestApp app, Guid employeeId, Guid clientId) =>
        app.Get<IFaceEmployeeAuthorizationRepository>().InsertAsync(new FaceEmployeeAuthorization { EmployeeId = employeeId, ClientId = clientId });

    [Fact]
    public async Task A_new_grant_is_filled_from_its_employee_and_one_for_an_unknown_employee_fails()
    {
        await using var app = await FaceTestApp.StartAsync();
        var employee = await app.Get<IEmployeeRepository>().InsertAsync(new Employee
        {
            Name = "Alice", Code = "A1", DepartmentId = Guid.NewGuid(), TypeId = Guid.NewGuid(), HeadImageUrl = "a.jpg",
            IdCard = "ID1", Phone = "123", CardNo = "C1", SpecialNo = "S1", Gender = 2
        });

        var grant = await GrantAsync(app, employee.Id, Guid.NewGuid());

        // Comparing two ten-field tuples checks all copied fields in one assertion, and a failure
        // prints both tuples side by side.
        Assert.Equal((employee.Name, employee.Code, employee.DepartmentId, employee.TypeId, employee.HeadImageUrl, employee.IdCard, employee.Phone, employee.CardNo, employee.SpecialNo, employee.Gender),
            (grant.Name, grant.Code, grant.DepartmentId, grant.TypeId, grant.HeadImageUrl, grant.IdCard, grant.Phone, grant.CardNo, grant.SpecialNo, grant.Gender));
        // The employee has never been modified, so the stamp is taken from its creation time.
        Assert.Equal(Seconds(employee.CreationTime), grant.ServerVersion);
        await Assert.ThrowsAsync<EntityNotFoundException>(() => GrantAsync(app, Guid.NewGuid(), Guid.NewGuid()));
        // Single proves the failed insert stored nothing and only the first grant exists.
        Assert.Single(await app.Get<IFaceEmployeeAuthorizationRepository>().GetListAsync());
    }

    [Fact]
    public async Task Grants_follow_their_employee_in_its_tenant_and_go_with_it()
    {
        await using var app = await FaceTestApp.StartAsync();
        var tenantId = Guid.NewGuid();
        Employee employee;
        // The employee and both grants are created inside this tenant scope, so they belong to
        // that tenant.
        using (app.Tenant(tenantId))
        {
            employee = await app.Get<IEmployeeRepository>().InsertAsync(new Employee { Name = "Alice" });
            await GrantAsync(app, employee.Id, Guid.NewGuid());
            await GrantAsync(app, employee.Id, Guid.NewGuid());
        }

        // Another module changes the employee from the host side.
        employee.Name = "Alice B";
        employee.Phone = "456";
        // The pause pushes LastModificationTime into a later whole second than CreationTime;
        // without it the strict comparison at the end of this block could fail after truncation.
        await Task.Delay(1100);
        await app.Get<IEmployeeRepository>().UpdateAsync(employee);

        using (app.Tenant(tenantId))
        {
            // Listing has to happen inside the same tenant scope, because the grants belong to
            // that tenant.
            var grants = await app.Get<IFaceEmployeeAuthorizationRepository>().GetListAsync();
            Assert.Equal(2, grants.Count);
            Assert.All(grants, x => Assert.Equal(("Alice B", "456", Seconds(employee.LastModificationTime!.Value)), (x.Name, x.Phone, x.ServerVersion)));
            Assert.True(grants[0].ServerVersion > Seconds(employee.CreationTime));

            // Deleting the employee must leave no grants behind.
            await app.Get<IEmployeeRepository>().DeleteAsync(employee.Id);
            Assert.Empty(await app.Get<IFaceEmployeeAuthorizationRepository>().GetListAsync());
        }
    }

    [Fact]
    public async Task Each_grant_change_is_broadcast_and_recounted_on_its_device()
    {
        await using var app = await FaceTestApp.StartAsync();
        var client = await app.Get<IFaceClientRepository>().InsertAsync(new FaceClient { Name = "Gate", DeviceNo = "SN1" });
        var alice = await app.Get<IEmployeeRepository>().InsertAsync(new Employee { Name = "Alice" });
        var bob = await app.Get<IEmployeeRepository>().InsertAsync(new Employee { Name = "Bob" });
        var grant = await GrantAsync(app, alice.Id, client.Id);
        await GrantAsync(app, bob.Id, client.Id);
        // Two grants on the same client raise its count to 2.
        Assert.Equal(2, (await app.Get<IFaceClientRepository>().GetAsync(client.Id)).AuthorizationCount);

        await app.Get<IFaceEmployeeAuthorizationRepository>().DeleteAsync(grant.Id);

        var device = await app.Get<IFaceClientRepository>().GetAsync(client.Id);
        Assert.Equal(1, device.AuthorizationCount);
        Assert.NotNull(device.LastAuthorizationTime);
        // Published events are filtered to this one grant: the first comes from its insert and the
        // last from its delete.
        var broadcast = app.Published.OfType<FaceEmployeeAuthorizationEto>().Where(x => x.Id == grant.Id).ToList();
        Assert.False(broadcast[0].IsDeleted);
        Assert.True(broadcast[^1].IsDeleted);
        // Every event for the grant carries the same employee and client ids, including the delete
        // event.
        Assert.All(broadcast, x => Assert.Equal((alice.Id, client.Id), (x.EmployeeId, x.ClientId)));
    }
}
