/*
 * Exercises the face module's device, device group, device copy and attendance setting application
 * services, and the device domain service, through a real host. Each test starts its own
 * FaceTestApp on a fresh SQLite file, so no test sees another's rows. Two helpers create a device
 * through the application service and a group whose module code is then written through the group
 * repository. Permission tests start the host with a single granted permission. The last two tests
 * read what the module broadcast through FaceTestApp.Published and what it logged through
 * LogRecorder.Messages.
 */
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Clients.Dtos;
using Zalvotia.Ics.Face.Enums;

namespace Zalvotia.Ics.Face.Tests;

public class ClientTests
{
    /// <summary>
    /// BindId defaults to Guid.Empty, and the unbind test shows a device created with that default
    /// listed as unbound.
    /// </summary>
    private static Task<FaceClientDto> CreateClientAsync(FaceTestApp app, string deviceNo, Guid? groupId = null, string? moduleCode = null, Guid bindId = default) =>
        app.Get<IFaceClientAppService>().CreateAsync(new CreateUpdateFaceClientDto { Name = "Camera " + deviceNo, DeviceNo = deviceNo, GroupId = groupId, ModuleCode = moduleCode, BindId = bindId });

    /// <summary>
    /// The group service is given only a name; the module code is written afterwards by loading the
    /// entity through the repository and updating it, each step resolved on its own scope through
    /// app.Get.
    /// </summary>
    private static async Task<Guid> CreateGroupAsync(FaceTestApp app, string name, string? moduleCode = null)
    {
        var group = await app.Get<IFaceClientGroupAppService>().CreateAsync(new CreateUpdateFaceClientGroupDto { Name = name });
        var repository = app.Get<IFaceClientGroupRepository>();
        var entity = await repository.GetAsync(group.Id);
        entity.ModuleCode = moduleCode;
        await repository.UpdateAsync(entity);
        return group.Id;
    }

    [Fact]
    public async Task Devices_are_created_listed_with_group_names_updated_and_deleted()
    {
        await using var app = await FaceTestApp.StartAsync();
        var service = app.Get<IFaceClientAppService>();
        var groupId = await CreateGroupAsync(app, "Gate");
        var created = await CreateClientAsync(app, "SN1", groupId);
        await CreateClientAsync(app, "SN2");

        // Two devices are sorted by DeviceNo descending with one per page: TotalCount still counts
        // both rows, and the first page holds SN2.
        var list = await service.GetListAsync(new PagedAndSortedResultRequestDto { Sorting = "DeviceNo DESC", MaxResultCount = 1 });
        Assert.Equal(2, list.TotalCount);
        Assert.Equal("SN2", Assert.Single(list.Items).DeviceNo);
        // Skipping one row gives SN1, the device created in the Gate group, so the list carries
        // the group's name next to the device.
        list = await service.GetListAsync(new PagedAndSortedResultRequestDto { Sorting = "DeviceNo DESC", SkipCount = 1 });
        Assert.Equal("Gate", Assert.Single(list.Items).GroupName);

        await service.UpdateAsync(created.Id, new CreateUpdateFaceClientDto { Name = "Renamed", DeviceNo = "SN1" });
        Assert.Equal("Renamed", (await service.GetAsync(created.Id)).Name);

        await service.DeleteAsync(created.Id);
        Assert.Equal(1, (await service.GetListAsync(new PagedAndSortedResultRequestDto())).TotalCount);
    }

    [Fact]
    public async Task Device_writes_are_refused_without_their_permissions()
    {
        // Only the create permission is granted, so the helper's create succeeds while update and
        // delete must throw; reading the device works with just this one permission.
        await using var app = await FaceTestApp.StartAsync(["Face.FaceClient.Create"]);
        var service = app.Get<IFaceClientAppService>();
        var created = await CreateClientAsync(app, "SN1");

        await Assert.ThrowsAsync<AbpAuthorizationException>(() => service.UpdateAsync(created.Id, new CreateUpdateFaceClientDto { DeviceNo = "SN1" }));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => service.DeleteAsync(created.Id));
        // The refused calls leave the device as it was created.
        Assert.Equal("SN1", (await service.GetAsync(created.Id)).DeviceNo);
    }

    [Fact]
    public async Task A_device_is_found_created_or_updated_by_its_bind_id()
    {
        await using var app = await FaceTestApp.StartAsync();
        var service = app.Get<IFaceClientAppService>();
        var bindId = Guid.NewGuid();

        // Both calls carry the same BindId, so the second finds the first device and updates it
        // instead of adding another: same Id, new name B, one row in all.
        var created = await service.CreateOrUpdateAsync(new CreateUpdateFaceClientDto { Name = "A", DeviceNo = "SN1", BindId = bindId });
        var updated = await service.CreateOrUpdateAsync(new CreateUpdateFaceClientDto { Name = "B", DeviceNo = "SN1", BindId = bindId });

        Assert.Equal(created.Id, updated.Id);
        Assert.Equal("B", (await service.GetByBindIdAsync(bindId)).Name);
        Assert.Equal(1, (await service.GetListAsync(new PagedAndSortedResultRequestDto())).TotalCount);
    }

    [Fact]
    public async Task A_module_lists_its_devices_and_those_of_its_client_groups()
    {
        await using var app = await FaceTestApp.StartAsync();
        var service = app.Get<IFaceClientAppService>();
        // Doors has module code door, so SN2 belongs to door through its group while SN1 belongs
        // to it by its own code; SN3 is on canteen and SN4 on neither.
        var doorGroup = await CreateGroupAsync(app, "Doors", "door");
        await CreateClientAsync(app, "SN1", moduleCode: "door");
        await CreateClientAsync(app, "SN2", doorGroup);
        await CreateClientAsync(app, "SN3", moduleCode: "canteen");
        await CreateClientAsync(app, "SN4");

        // Order() is applied because the test checks which devices are listed, not their order; an
        // empty module code lists all four.
        Assert.Equal(["SN1", "SN2"], (await service.GetAllListAsync("door")).Items.Select(x => x.DeviceNo).Order());
        Assert.Equal(["SN3"], (await service.GetAllListAsync("canteen")).Items.Select(x => x.DeviceNo));
        Assert.Equal(4, (await service.GetAllListAsync("")).Items.Count);
        Assert.Equal(["SN2"], (await service.GetGroupListAsync(doorGroup)).Items.Select(x => x.DeviceNo));
    }

    [Fact]
    public async Task Unbound_devices_are_listed_with_the_one_bound_to_the_given_record()
    {
        await using var app = await FaceTestApp.StartAsync();
        var service = app.Get<IFaceClientAppService>();
        var bindId = Guid.NewGuid();
        // SN1 has no binding, SN2 is bound to bindId and SN3 to another record.
        await CreateClientAsync(app, "SN1");
        await CreateClientAsync(app, "SN2", moduleCode: "door", bindId: bindId);
        await CreateClientAsync(app, "SN3", moduleCode: "door", bindId: Guid.NewGuid());

        // With null only SN1 comes back; passing bindId adds SN2, the device bound to that record,
        // while SN3 stays out.
        Assert.Equal(["SN1"], (await service.GetUnbindListAsync(null)).Items.Select(x => x.DeviceNo));
        Assert.Equal(["SN1", "SN2"], (await service.GetUnbindListAsync(bindId)).Items.Select(x => x.DeviceNo).Order());
    }

    [Fact]
    public async Task Binding_a_record_frees_the_device_bound_to_it_before()
    {
        await using var app = await FaceTestApp.StartAsync();
        var bindId = Guid.NewGuid();
        var first = await CreateClientAsync(app, "SN1");
        var second = await CreateClientAsync(app, "SN2");
        var third = await CreateClientAsync(app, "SN3");
        // Each Service() call resolves from a new scope, as separate requests would.
        IFaceClientAppService Service() => app.Get<IFaceClientAppService>();

        // Binding second to the same record frees first: it no longer answers to bindId, and its
        // ModuleCode is reset to an empty string.
        await Service().BindAsync(first.Id, "door", bindId);
        await Service().BindAsync(second.Id, "door", bindId);
        Assert.Equal(second.Id, (await Service().GetByBindIdAsync(bindId)).Id);
        Assert.Equal("", (await Service().GetAsync(first.Id)).ModuleCode);

        // The domain service does the same for other modules.
        await app.Get<IFaceClientManager>().BindAsync(third.Id, "door", bindId);
        Assert.Equal(third.Id, (await Service().GetByBindIdAsync(bindId)).Id);
        // The manager's bind frees second the same way, setting its BindId back to Guid.Empty.
        Assert.Equal(Guid.Empty, (await Service().GetAsync(second.Id)).BindId);
        // A null device id unbinds the record, so no device is found for it afterwards.
        await app.Get<IFaceClientManager>().BindAsync(null, "door", bindId);
        Assert.Null(await Service().GetByBindIdAsync(bindId));
    }

    [Fact]
    public async Task Groups_are_created_listed_updated_and_deleted()
    {
        await using var app = await FaceTestApp.StartAsync();
        var service = app.Get<IFaceClientGroupAppService>();
        var group = await service.CreateAsync(new CreateUpdateFaceClientGroupDto { Name = "Gate" });
        await service.CreateAsync(new CreateUpdateFaceClientGroupDto { Name = "Hall" });

        // After the rename both groups are still listed; after the delete the paged list holds
        // only Hall.
        await service.UpdateAsync(group.Id, new CreateUpdateFaceClientGroupDto { Name = "Main gate" });
        Assert.Equal("Main gate", (await service.GetAsync(group.Id)).Name);
        Assert.Equal(2, (await service.GetAllListAsync()).Items.Count);

        await service.DeleteAsync(group.Id);
        Assert.Equal(["Hall"], (await service.GetListAsync(new PagedAndSortedResultRequestDto())).Items.Select(x => x.Name));
    }

    [Fact]
    public async Task Copies_take_their_own_create_and_update_inputs_and_need_their_permission_to_be_read()
    {
        await using var app = await FaceTestApp.StartAsync();
        var service = app.Get<IFaceClientCopyAppService>();
        var clientId = Guid.NewGuid();
        // ClientId is a fresh Guid that matches no device, and create and update still succeed
        // with it.
        var copy = await service.CreateAsync(new CreateFaceClientCopyDto { ClientId = clientId, Name = "Copy" });

        await service.UpdateAsync(copy.Id, new UpdateFaceClientCopyDto { ClientId = clientId, Name = "Renamed" });
        Assert.Equal("Renamed", (await service.GetAsync(copy.Id)).Name);
        await service.DeleteAsync(copy.Id);
        Assert.Equal(0, (await service.GetListAsync(new PagedAndSortedResultRequestDto())).TotalCount);

        // A second host, on its own file, is granted only the copy create permission: it can
        // create a copy, but reading one or the list needs a permission beyond this one, which the
        // full grant of the first host held.
        await using var reader = await FaceTestApp.StartAsync(["Face.FaceClientCopy.Create"]);
        copy = await reader.Get<IFaceClientCopyAppService>().CreateAsync(new CreateFaceClientCopyDto { ClientId = clientId, Name = "Copy" });
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => reader.Get<IFaceClientCopyAppService>().GetAsync(copy.Id));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => reader.Get<IFaceClientCopyAppService>().GetListAsync(new PagedAndSortedResultRequestDto()));
    }

    [Fact]
    public async Task Attendance_settings_are_kept_listed_and_deleted_all_at_once()
    {
        await using var app = await FaceTestApp.StartAsync();
        var service = app.Get<IFaceAttendanceSettingAppService>();
        var setting = await service.CreateAsync(new CreateUpdateFaceAttendanceSettingDto { ClientId = Guid.NewGuid(), Direction = FaceDirection.In });
        await service.CreateAsync(new CreateUpdateFaceAttendanceSettingDto { ClientId = Guid.NewGuid(), Direction = FaceDirection.Out });

        await service.UpdateAsync(setting.Id, new CreateUpdateFaceAttendanceSettingDto { ClientId = setting.ClientId, Direction = FaceDirection.Out });
        Assert.Equal(FaceDirection.Out, (await service.GetAsync(setting.Id)).Direction);
        Assert.Equal(2, (await service.GetAllListAsync()).Items.Count);

        // DeleteAllAsync takes no input and removes every setting, leaving an empty list.
        await service.DeleteAllAsync();
        Assert.Empty((await service.GetAllListAsync()).Items);
    }

    [Fact]
    public async Task A_serial_used_by_another_device_in_any_tenant_is_refused_and_not_saved()
    {
        await using var app = await FaceTestApp.StartAsync();
        // The tenant switch flows into this awaited create and is undone when the using block
        // ends, so SN1 belongs to another tenant and SN2 to the host.
        using (app.Tenant(Guid.NewGuid())) await CreateClientAsync(app, "SN1");
        var own = await CreateClientAsync(app, "SN2");

        // Although the host's list below shows no SN1, the create is refused with this message, so
        // the serial check reaches across tenants.
        var refused = await Assert.ThrowsAsync<UserFriendlyException>(() => CreateClientAsync(app, "SN1"));
        Assert.Equal("The device number SN1 has been used by another device.", refused.Message);
        // Giving the host's own device the taken serial is refused the same way.
        await Assert.ThrowsAsync<UserFriendlyException>(() => app.Get<IFaceClientAppService>().UpdateAsync(own.Id, new CreateUpdateFaceClientDto { DeviceNo = "SN1" }));

        // Neither refused call saved anything: the host still lists only SN2.
        Assert.Equal(["SN2"], (await app.Get<IFaceClientAppService>().GetAllListAsync("")).Items.Select(x => x.DeviceNo));
        // The recorder is a singleton that gathers events from all tenants, and it holds just the
        // two successful creates in order, so the refused writes broadcast nothing.
        Assert.Equal(["SN1", "SN2"], app.Published.OfType<FaceClientEto>().Select(x => x.DeviceNo));
    }

    [Fact]
    public async Task Each_device_change_is_logged_with_its_serial()
    {
        await using var app = await FaceTestApp.StartAsync();
        // LogRecorder.Messages is static and shared by every test in the process, so a fresh Guid
        // serial makes this test's line unique.
        var deviceNo = Guid.NewGuid().ToString();

        await CreateClientAsync(app, deviceNo);

        Assert.Contains($"[FaceClientLocalEventHandler] {deviceNo}", LogRecorder.Messages);
    }
}
