/*
 * Declares read-only record queries (single, paged, current per device, last per employee, today's
 * counts per group, unpaged list) and an attendance report query.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.Face.Records.Dtos;

namespace Zalvotia.Ics.Face.Records;

public interface IFaceRecordAppService : IReadOnlyAppService<FaceRecordDto, Guid, FaceRecordPagedAndSortedResultRequestDto>
{
    Task<FaceRecordDto> GetCurrentAsync(string deviceNo);
    Task<FaceRecordDto> GetEmployeeLastAsync(Guid employeeId);
    Task<FacePersonNumberDto> GetTodayCountAsync(Guid groupId);
    /// <summary>
    /// Takes the unpaged filter form and returns a ListResultDto with no total count.
    /// </summary>
    Task<ListResultDto<FaceRecordDto>> GetAllListAsync(FaceRecordRequestDto input);
}

public interface IAttendanceAppService
{
    Task<ListResultDto<AttendanceDto>> GetListAsync(AttendanceRequestDto input);
}
