/*
 * Tests the two record services, FaceRecordAppService through its interface and
 * FaceAttendanceAppService, together with the attendance grid service. Every test seeds devices,
 * groups, employees, grants and scan records through the repositories, then reads them back
 * through the services. Covered behaviours: filtered lists with names filled in, the current
 * record per device, the last record per employee, today's in and out counts, and the grid in its
 * default mode and in the mode selected by attendanceMode "1".
 */
using Zalvotia.Ics.Face.Authorizations;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Enums;
using Zalvotia.Ics.Face.Records;
using Zalvotia.Ics.Face.Records.Dtos;
using Zalvotia.Ics.OrganizationUnit.Departments;
using Zalvotia.Ics.OrganizationUnit.Employees;

namespace Zalvotia.Ics.Face.Tests;

public class RecordTests
{
    /// <summary>
    /// Midnight three days ago. Hours added to it give times on a finished past day, which the grid
    /// can judge.
    /// </summary>
    private static readonly DateTime Day = DateTime.Today.AddDays(-3);

    // Scan records come from the devices, employees and grants from other modules: all through the repositories.
    private static Task<FaceRecord> ScanAsync(FaceTestApp app, FaceRecord record) => app.Get<IFaceRecordRepository>().InsertAsync(record);

    /// <summary>
    /// IsEdu is always true here so the listing test can check that the flag is copied onto record
    /// DTOs.
    /// </summary>
    private static Task<Employee> EmployeeAsync(FaceTestApp app, string name, Guid? departmentId = null, Guid? typeId = null) =>
        app.Get<IEmployeeRepository>().InsertAsync(new Employee { Name = name, DepartmentId = departmentId, TypeId = typeId, IsEdu = true });

    /// <summary>
    /// Creates a group, optionally tied to a module code, then a camera inside it, and returns the
    /// group id with the camera.
    /// </summary>
    private static async Task<(Guid GroupId, FaceClient Client)> DeviceAsync(FaceTestApp app, string deviceNo, string? moduleCode = null)
    {
        var group = await app.Get<IFaceClientGroupRepository>().InsertAsync(new FaceClientGroup { Name = "Group " + deviceNo, ModuleCode = moduleCode });
        return (group.Id, await app.Get<IFaceClientRepository>().InsertAsync(new FaceClient { Name = "Camera " + deviceNo, DeviceNo = deviceNo, GroupId = group.Id }));
    }

    [Fact]
    public async Task Both_record_services_list_with_their_filters_newest_first_with_names_filled_in()
    {
        await using var app = await FaceTestApp.StartAsync();
        var department = await app.Get<IDepartmentRepository>().InsertAsync(new Department { Name = "Sales" });
        var type = await app.Get<IEmployeeTypeRepository>().InsertAsync(new EmployeeType { Name = "Teacher" });
        var alice = await EmployeeAsync(app, "Alice", department.Id, type.Id);
        var (doorGroup, camera) = await DeviceAsync(app, "SN1", "door");
        // The stored ClientName is "old name", yet the listing below expects "Camera SN1", so the
        // services show the client's current name, not the copy on the record.
        FaceRecord Scan(Guid employeeId, string name, double hours, string? moduleCode = "door", bool repeated = false) => new()
        {
            ClientId = camera.Id, ClientName = "old name", DeviceNo = "SN1", GroupId = doorGroup, ModuleCode = moduleCode, EmployeeId = employeeId,
            EmployeeName = name, DepartmentId = department.Id, EmployeeTypeId = type.Id, RecordTime = Day.AddHours(hours), IsRepeated = repeated
        };
        // Hours 9 to 13: a plain door scan, one with no module code, a repeated one, one with an
        // empty employee id, and Bob's canteen scan with no client or group.
        await ScanAsync(app, Scan(alice.Id, "Alice", 9));
        await ScanAsync(app, Scan(alice.Id, "Alice", 10, moduleCode: null));
        await ScanAsync(app, Scan(alice.Id, "Alice", 11, repeated: true));
        await ScanAsync(app, Scan(Guid.Empty, "", 12));
        await ScanAsync(app, new FaceRecord { EmployeeId = Guid.NewGuid(), EmployeeName = "Bob", ModuleCode = "canteen", RecordTime = Day.AddHours(13) });

        // FaceRecordAppService takes a module's records by the module's client groups, else by the record's module code.
        var records = await app.Get<IFaceRecordAppService>().GetListAsync(new FaceRecordPagedAndSortedResultRequestDto { ModuleCode = "door", StrangerType = FaceRecordStrangerType.Employee });
        // Only the 10:00 and 9:00 scans count. The 10:00 scan has no module code but sits in the
        // door group; the repeated 11:00 scan and the empty-employee 12:00 scan are left out.
        Assert.Equal(2, records.TotalCount);
        Assert.Equal([10, 9], records.Items.Select(x => x.RecordTime.Hour));
        Assert.All(records.Items, x => Assert.Equal(("Camera SN1", "Sales", "Teacher", true), (x.ClientName, x.DepartmentName, x.EmployeeTypeName, x.IsEdu)));
        // Bob's record has no group, so only its own module code can match "canteen".
        Assert.Equal(["Bob"], (await app.Get<IFaceRecordAppService>().GetListAsync(new FaceRecordPagedAndSortedResultRequestDto { ModuleCode = "canteen" })).Items.Select(x => x.EmployeeName));
        // The camera has four records between 9:00 and 13:00, and three of them come back.
        Assert.Equal(3, (await app.Get<IFaceRecordAppService>().GetAllListAsync(new FaceRecordRequestDto { ClientId = camera.Id, StartTime = Day.AddHours(9), EndTime = Day.AddHours(13) })).Items.Count);

        // FaceAttendanceAppService takes them by the record's module code alone.
        var attendance = await app.Get<FaceAttendanceAppService>().GetListAsync(new FaceRecordPagedAndSortedResultRequestDto { ModuleCode = "door", StrangerType = FaceRecordStrangerType.Not });
        // Unlike the first service, this one drops the 10:00 scan, because its null module code
        // does not match "door".
        Assert.Equal([9], attendance.Items.Select(x => x.RecordTime.Hour));
        Assert.Equal("Camera SN1", attendance.Items[0].ClientName);
        // "li" matches part of "Alice". With no module code filter the 10:00 scan is back, while
        // the repeated and empty-employee scans still stay out.
        var named = await app.Get<FaceAttendanceAppService>().GetAllListAsync(new FaceRecordRequestDto { EmployeeName = "li", DepartmentId = department.Id, EmployeeTypeId = type.Id, GroupId = doorGroup });
        Assert.Equal([10, 9], named.Items.Select(x => x.RecordTime.Hour));
    }

    [Fact]
    public async Task A_device_current_record_is_found_across_tenants_else_a_default_one()
    {
        await using var app = await FaceTestApp.StartAsync();
        // Records are written under a random tenant and read from outside it, so the lookup must
        // cross tenants.
        using (app.Tenant(Guid.NewGuid()))
        {
            await ScanAsync(app, new FaceRecord { DeviceNo = "SN1", EmployeeName = "Alice", RecordTime = Day.AddHours(8) });
            await ScanAsync(app, new FaceRecord { DeviceNo = "SN1", EmployeeName = "Bob", RecordTime = Day.AddHours(7) });
        }

        // Alice's scan at 8:00 is later than Bob's at 7:00, so hers is the current one.
        Assert.Equal("Alice", (await app.Get<IFaceRecordAppService>().GetCurrentAsync("SN1")).EmployeeName);
        Assert.Equal("Alice", (await app.Get<FaceAttendanceAppService>().GetCurrentAsync("SN1")).EmployeeName);
        foreach (var missing in new[] { await app.Get<IFaceRecordAppService>().GetCurrentAsync("SN2"), await app.Get<FaceAttendanceAppService>().GetCurrentAsync("SN2") })
        {
            // An unknown device still returns a record: its device number is set, and its name and
            // employee id are empty.
            Assert.Equal(("SN2", "", Guid.Empty), (missing.DeviceNo, missing.EmployeeName, missing.EmployeeId));
        }
    }

    [Fact]
    public async Task An_employee_last_created_record_comes_from_the_cache_else_a_default_one()
    {
        await using var app = await FaceTestApp.StartAsync();
        var employeeId = Guid.NewGuid();
        await ScanAsync(app, new FaceRecord { EmployeeId = employeeId, DeviceNo = "SN1", RecordTime = Day.AddHours(9) });
        // This record is inserted second but has the earlier RecordTime, so the expected result
        // proves that creation order decides, not scan time.
        var last = await ScanAsync(app, new FaceRecord { EmployeeId = employeeId, DeviceNo = "SN2", RecordTime = Day.AddHours(8) });

        Assert.Equal(last.Id, (await app.Get<IFaceRecordAppService>().GetEmployeeLastAsync(employeeId)).Id);
        Assert.Equal(last.Id, (await app.Get<FaceAttendanceAppService>().GetEmployeeLastAsync(employeeId)).Id);
        var unknown = Guid.NewGuid();
        foreach (var missing in new[] { await app.Get<IFaceRecordAppService>().GetEmployeeLastAsync(unknown), await app.Get<FaceAttendanceAppService>().GetEmployeeLastAsync(unknown) })
        {
            // An unknown employee gets a default record that carries the asked-for id, an empty
            // record id and an empty name.
            Assert.Equal((unknown, Guid.Empty, ""), (missing.EmployeeId, missing.Id, missing.EmployeeName));
        }
    }

    [Fact]
    public async Task Today_counts_granted_employees_scans_in_and_out_and_who_is_still_in()
    {
        await using var app = await FaceTestApp.StartAsync();
        var (groupId, camera) = await DeviceAsync(app, "SN1");
        var alice = await EmployeeAsync(app, "Alice");
        var bob = await EmployeeAsync(app, "Bob");
        await EmployeeAsync(app, "Carol");
        // Carol gets no grant on the camera, so she must not be counted.
        foreach (var employee in new[] { alice, bob })
            await app.Get<IFaceEmployeeAuthorizationRepository>().InsertAsync(new FaceEmployeeAuthorization { EmployeeId = employee.Id, ClientId = camera.Id });
        // Alice goes in and out and Bob goes in, all within the last few seconds. Bob's scan from
        // yesterday must not count today.
        var now = DateTime.Now;
        await ScanAsync(app, new FaceRecord { GroupId = groupId, EmployeeId = alice.Id, Direction = FaceDirection.In, RecordTime = now.AddSeconds(-3) });
        await ScanAsync(app, new FaceRecord { GroupId = groupId, EmployeeId = alice.Id, Direction = FaceDirection.Out, RecordTime = now.AddSeconds(-2) });
        await ScanAsync(app, new FaceRecord { GroupId = groupId, EmployeeId = bob.Id, Direction = FaceDirection.In, RecordTime = now.AddSeconds(-1) });
        await ScanAsync(app, new FaceRecord { GroupId = groupId, EmployeeId = bob.Id, Direction = FaceDirection.In, RecordTime = DateTime.Today.AddDays(-1) });

        foreach (var count in new[] { await app.Get<IFaceRecordAppService>().GetTodayCountAsync(groupId), await app.Get<FaceAttendanceAppService>().GetTodayCountAsync(groupId) })
            Assert.Equal((2, 2, 1, 1), (count.All, count.In, count.Out, count.Current));
    }

    [Fact]
    public async Task The_check_mode_grid_judges_each_half_day_and_leaves_future_days_unjudged()
    {
        await using var app = await FaceTestApp.StartAsync();
        // Each key is an employee name and each value lists that employee's scan hours on Day; 7.5
        // means 07:30.
        var scans = new Dictionary<string, double[]>
        {
            ["A on time"] = [7.5, 17], ["B late, early leave"] = [9, 15], ["C morning absent"] = [17],
            ["D afternoon absent"] = [7], ["E no scan"] = []
        };
        foreach (var (name, hours) in scans)
        {
            var employee = await EmployeeAsync(app, name);
            foreach (var hour in hours) await ScanAsync(app, new FaceRecord { EmployeeId = employee.Id, RecordTime = Day.AddHours(hour) });
        }

        // The range runs from Day to two days after today, so the first column is a judged past
        // day and the last is in the future.
        var grid = await app.Get<IAttendanceAppService>().GetListAsync(new AttendanceRequestDto { StartTime = Day, EndTime = DateTime.Today.AddDays(2) });

        // On-time scans give Normal. A late arrival plus an early departure combine two flags. A
        // single 17:00 scan marks the morning absent, a single 7:00 scan marks the afternoon
        // absent, and no scan at all gives Leave.
        Assert.Equal(
            [AttendanceDtoState.Normal, AttendanceDtoState.LateFront | AttendanceDtoState.AdvanceEarly, AttendanceDtoState.LeaveFront, AttendanceDtoState.LeaveEarly, AttendanceDtoState.Leave],
            grid.Items.Select(x => x.Days[0]));
        Assert.All(grid.Items, x => Assert.Equal(AttendanceDtoState.NoWork, x.Days[^1]));
    }

    [Fact]
    public async Task The_card_mode_grid_counts_any_scan_as_a_normal_day()
    {
        // Attendance mode "1" switches the grid to the card mode.
        await using var app = await FaceTestApp.StartAsync(attendanceMode: "1");
        var department = await app.Get<IDepartmentRepository>().InsertAsync(new Department { Name = "Sales" });
        var alice = await EmployeeAsync(app, "Alice", department.Id);
        await EmployeeAsync(app, "Bob", department.Id);
        await EmployeeAsync(app, "Carol");
        // One 15:00 scan is enough for Alice to count Normal in this mode.
        await ScanAsync(app, new FaceRecord { EmployeeId = alice.Id, DepartmentId = department.Id, RecordTime = Day.AddHours(15) });

        // The department filter leaves Carol out, and a range of one day makes every row hold
        // exactly one column.
        var grid = await app.Get<IAttendanceAppService>().GetListAsync(new AttendanceRequestDto { DepartmentId = department.Id, StartTime = Day, EndTime = Day.AddDays(1) });

        // Bob has no scan, so he gets Leave, and both rows get the department name filled in.
        Assert.Equal([("Alice", "Sales", AttendanceDtoState.Normal), ("Bob", "Sales", AttendanceDtoState.Leave)], grid.Items.Select(x => (x.EmployeeName, x.DepartmentName, Assert.Single(x.Days))));
    }
}
