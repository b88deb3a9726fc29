/*
 * Declares the application-service contracts for devices, groups, copies and attendance settings
 * on top of the generic CRUD interfaces, adding lookups by bind id, module and group. Devices,
 * groups and settings use one DTO for both create and update, while copies use separate create and
 * update DTOs.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.Face.Clients.Dtos;

namespace Zalvotia.Ics.Face.Clients;

public interface IFaceClientAppService : ICrudAppService<FaceClientDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateFaceClientDto>
{
    Task<FaceClientDto> GetByBindIdAsync(Guid bindId);
    Task<FaceClientDto> CreateOrUpdateAsync(CreateUpdateFaceClientDto input);
    /// <summary>
    /// Unlike GetListAsync, these return a ListResultDto with no paging and no total count.
    /// </summary>
    Task<ListResultDto<FaceClientDto>> GetAllListAsync(string moduleCode);
    Task<ListResultDto<FaceClientDto>> GetUnbindListAsync(Guid? bindId);
    Task BindAsync(Guid? faceClientId, string moduleCode, Guid bindId);
    Task<ListResultDto<FaceClientDto>> GetGroupListAsync(Guid groupId);
}

public interface IFaceClientGroupAppService : ICrudAppService<FaceClientGroupDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateFaceClientGroupDto>
{
    Task<ListResultDto<FaceClientGroupDto>> GetAllListAsync();
}

public interface IFaceClientCopyAppService : ICrudAppService<FaceClientCopyDto, Guid, PagedAndSortedResultRequestDto, CreateFaceClientCopyDto, UpdateFaceClientCopyDto>;

public interface IFaceAttendanceSettingAppService : ICrudAppService<FaceAttendanceSettingDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateFaceAttendanceSettingDto>
{
    Task<ListResultDto<FaceAttendanceSettingDto>> GetAllListAsync();
    Task DeleteAllAsync();
}
