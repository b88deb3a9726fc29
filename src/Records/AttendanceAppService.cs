/*
 * Builds a per-employee, per-day attendance grid for a time range, optionally limited to one
 * department. It loads departments, employees and face records up front, then classifies each day
 * in memory. The Face.AttendanceMode setting chooses between presence-only scoring and
 * check-in/check-out scoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Face.Enums;
using Zalvotia.Ics.Face.Records.Dtos;
using Zalvotia.Ics.OrganizationUnit.Departments;
using Zalvotia.Ics.OrganizationUnit.Employees;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Face.Records;

public class AttendanceAppService : FaceAppService, IAttendanceAppService
{
    private readonly IDepartmentRepository _departmentRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IFaceRecordRepository _recordRepository;

    public AttendanceAppService(
        IDepartmentRepository departmentRepository,
        IEmployeeRepository employeeRepository,
        IFaceRecordRepository recordRepository)
    {
        _departmentRepository = departmentRepository;
        _employeeRepository = employeeRepository;
        _recordRepository = recordRepository;
    }

    public virtual async Task<ListResultDto<AttendanceDto>> GetListAsync(AttendanceRequestDto input)
    {
        // All departments are loaded so that each employee's department name can be looked up in
        // memory.
        var departments = await _departmentRepository.GetListAsync();
        var employeeQ = (await _employeeRepository.GetQueryableAsync())
            .WhereIf(input.DepartmentId.HasValue, _ => _.DepartmentId == input.DepartmentId)
            .OrderBy(_ => _.Name);
        var employees = await _employeeRepository.AsyncExecuter.ToListAsync(employeeQ);
        // The range is half-open: StartTime is included and EndTime is excluded.
        var recordQ = (await _recordRepository.GetQueryableAsync())
            .Where(_ => _.RecordTime >= input.StartTime && _.RecordTime < input.EndTime)
            .WhereIf(input.DepartmentId.HasValue, _ => _.DepartmentId == input.DepartmentId);
        var records = await _recordRepository.AsyncExecuter.ToListAsync(recordQ);
        // Only the value "1" selects Card mode, and any other value, including a missing setting,
        // gives Check mode.
        var mode = (await SettingProvider.GetOrNullAsync("Face.AttendanceMode")) == "1" ? AttendanceMode.Card : AttendanceMode.Check;
        var attendances = new List<AttendanceDto>();
        foreach (var item in employees)
        {
            var days = new List<AttendanceDtoState>();
            // Days are stepped in 24-hour units from StartTime, so the 8:00, 12:00 and 16:30
            // cut-offs are offsets from StartTime's time of day. For example, StartTime 00:00 on
            // day 1 and EndTime 00:00 on day 4 give three entries.
            var tempTime = input.StartTime;
            while (tempTime < input.EndTime)
            {
                var state = AttendanceDtoState.NoWork;
                // Days starting after the current local time stay NoWork, while the current day is
                // still scored.
                if (tempTime < DateTime.Now)
                {
                    // This filters the preloaded list, and the query runs again for each Any call
                    // below.
                    var tempRecords = records.Where(x => x.EmployeeId == item.Id && x.RecordTime >= tempTime &&
                                                         x.RecordTime < tempTime.AddDays(1));
                    if (mode == AttendanceMode.Card)
                    {
                        state = tempRecords.Any() ? AttendanceDtoState.Normal : AttendanceDtoState.Leave;
                    }
                    else
                    {
                        if (!tempRecords.Any())
                            state = AttendanceDtoState.Leave;
                        else
                        {
                            // A record at or before the 8-hour offset counts as on-time arrival,
                            // and one at or after 16.5 hours counts as a full-day departure.
                            var hasFrontItem = tempRecords.Any(x => x.RecordTime <= tempTime.AddHours(8));
                            var hasBackItem = tempRecords.Any(x => x.RecordTime >= tempTime.AddHours(16.5));
                            if (hasFrontItem && hasBackItem)
                            {
                                state = AttendanceDtoState.Normal;
                            }
                            else
                            {
                                // Flags are OR-ed onto the starting NoWork value. For example, a
                                // single record at 10:00 gives LateFront, because it falls after
                                // 8:00 and by 12:00. It also gives LeaveEarly, because nothing
                                // falls between 12:00 and 16:30.
                                if (!hasFrontItem)
                                {
                                    if (tempRecords.Any(x =>
                                            x.RecordTime > tempTime.AddHours(8) && x.RecordTime <=
                                            tempTime.AddHours(12)))
                                        state |= AttendanceDtoState.LateFront;
                                    else
                                        state |= AttendanceDtoState.LeaveFront;
                                }

                                if (!hasBackItem)
                                {
                                    // The bounds are exclusive, so a record at exactly 12:00
                                    // counts toward neither early-leave window.
                                    if (tempRecords.Any(x => x.RecordTime < tempTime.AddHours(16.5) &&
                                                             x.RecordTime > tempTime.AddHours(12)))
                                        state |= AttendanceDtoState.AdvanceEarly;
                                    else
                                        state |= AttendanceDtoState.LeaveEarly;
                                }
                            }
                        }
                    }
                }

                days.Add(state);

                tempTime = tempTime.AddDays(1);
            }

            // An employee whose department is not found gets an empty department name.
            var department = departments.FirstOrDefault(x => x.Id == item.DepartmentId);
            attendances.Add(new AttendanceDto
            {
                EmployeeId = item.Id,
                EmployeeName = item.Name,
                DepartmentName = department == null ? "" : department.Name,
                Days = days
            });
        }

        return new ListResultDto<AttendanceDto>(attendances);
    }
}
