/*
 * Serves read-only queries over face recognition records: paged lists, a full filtered list, the
 * latest record for a device or an employee, and today's in/out headcount for a client group. The
 * paged and full lists both build their query in CreateMyFilteredQueryAsync, sort newest first in
 * ApplyDefaultSorting, and pass through MapToGetListOutputDtosAsync to fill in names. The
 * per-employee lookup reads a distributed cache keyed by employee id to find that employee's last
 * record id. When no record is found, the single-record lookups return a placeholder record
 * instead of null.
 */
using Zalvotia.Ics.Face.Authorizations;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Enums;
using Zalvotia.Ics.Face.Records.Ctos;
using Zalvotia.Ics.Face.Records.Dtos;
using Zalvotia.Ics.Face.Units;
using Zalvotia.Ics.Face.Web.Units;
using Zalvotia.Ics.OrganizationUnit.Departments;
using Zalvotia.Ics.OrganizationUnit.Employees;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Face.Records;

public class FaceRecordAppService : ReadOnlyAppService<
        FaceRecord, FaceRecordDto, Guid, FaceRecordPagedAndSortedResultRequestDto>,
    IFaceRecordAppService
{
    private readonly IFaceRecordRepository _repository;
    private readonly IFaceClientRepository _clientRepository;
    private readonly IDepartmentRepository _departmentRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IEmployeeTypeRepository _employeeTypeRepository;
    /// <summary>
    /// Maps an employee id to an entry whose LastRecordId points at that employee's latest record;
    /// this class only reads from it.
    /// </summary>
    private readonly IDistributedCache<FaceRecordEmployeeCto, Guid> _recordEmployeeCache;
    private readonly IFaceEmployeeAuthorizationRepository _faceEmployeeAuthorizationRepository;
    public FaceRecordAppService(IFaceRecordRepository repository, IFaceClientRepository clientRepository,
        IDepartmentRepository departmentRepository, IEmployeeRepository employeeRepository,
        IEmployeeTypeRepository employeeTypeRepository,
        IDistributedCache<FaceRecordEmployeeCto, Guid> recordEmployeeCache,
        IFaceEmployeeAuthorizationRepository faceEmployeeAuthorizationRepository)
        : base(repository)
    {
        _repository = repository;
        _clientRepository = clientRepository;
        _departmentRepository = departmentRepository;
        _employeeRepository = employeeRepository;
        _employeeTypeRepository = employeeTypeRepository;
        _recordEmployeeCache = recordEmployeeCache;
        _faceEmployeeAuthorizationRepository = faceEmployeeAuthorizationRepository;
    }

    /// <summary>
    /// Builds the query shared by the paged list and GetAllListAsync. Records flagged IsRepeated
    /// are always excluded, and each other filter applies only when its input is set. The time
    /// window is half-open: StartTime 08:00 and EndTime 09:00 keep 08:00:00 but drop 09:00:00.
    /// EmployeeName is a substring match, and StrangerType Employee keeps only records whose
    /// EmployeeId is not empty.
    /// </summary>
    protected virtual async Task<IQueryable<FaceRecord>> CreateMyFilteredQueryAsync(IFaceRecordRequestDto input)
    {
        var query = (await ReadOnlyRepository.GetQueryableAsync())
            .Where(x => x.IsRepeated == false)
            .WhereIf(input.ClientId.HasValue, x => x.ClientId == input.ClientId)
            .WhereIf(input.StartTime.HasValue, x => x.RecordTime >= input.StartTime)
            .WhereIf(input.EndTime.HasValue, x => x.RecordTime < input.EndTime)
            .WhereIf(input.GroupId.HasValue, x => x.GroupId == input.GroupId)
            .WhereIf(input.DepartmentId.HasValue, x => x.DepartmentId == input.DepartmentId)
            .WhereIf(input.EmployeeTypeId.HasValue, x => x.EmployeeTypeId == input.EmployeeTypeId)
            .WhereIf(input.EmployeeName is not null, x => x.EmployeeName.Contains(input.EmployeeName!))
            .WhereIf(input.StrangerType == FaceRecordStrangerType.Employee, x => x.EmployeeId != Guid.Empty);

        // A null or empty ModuleCode adds no filter. Otherwise, if a module provider exists and
        // returns at least one group id, records are matched by GroupId against that list. With no
        // provider, or with a null or empty list, the query falls back to an exact ModuleCode
        // match.
        if (!string.IsNullOrEmpty(input.ModuleCode))
        {
            var provider = LazyServiceProvider.GetRequiredService<IFaceModuleOptionsFactory>().Create(input.ModuleCode);
            if (provider is not null)
            {
                var groupIds = await provider.GetClientGroupIdListAsync();
                if (groupIds is not null && groupIds.Count > 0)
                {
                    query = query.Where(x => groupIds.Contains(x.GroupId!.Value));
                }
                else
                {
                    query = query.Where(x => x.ModuleCode == input.ModuleCode);
                }
            }
            else
            {
                query = query.Where(x => x.ModuleCode == input.ModuleCode);
            }
        }

        return query;
    }

    /// <summary>
    /// Delegates so the base paged list applies the same filters as GetAllListAsync.
    /// </summary>
    protected override async Task<IQueryable<FaceRecord>> CreateFilteredQueryAsync(FaceRecordPagedAndSortedResultRequestDto input)
    {
        return await CreateMyFilteredQueryAsync(input);
    }

    protected override IQueryable<FaceRecord> ApplyDefaultSorting(IQueryable<FaceRecord> query)
    {
        return query.OrderByDescending(x => x.RecordTime);
    }

    /// <summary>
    /// Loads every client, employee, department and employee type once per call instead of once per
    /// record. Each dto is then matched by id with a linear search. When an id has no match, that
    /// field keeps whatever the base mapping set.
    /// </summary>
    protected override async Task<List<FaceRecordDto>> MapToGetListOutputDtosAsync(List<FaceRecord> entities)
    {
        var faceClientList = await _clientRepository.GetListAsync();
        var employeeList = await _employeeRepository.GetListAsync();
        var departmentList = await _departmentRepository.GetListAsync();
        var employeeTypeList = await _employeeTypeRepository.GetListAsync();

        var dtos = await base.MapToGetListOutputDtosAsync(entities);

        foreach (var dto in dtos)
        {
            //FaceClient
            var faceClient = faceClientList.FirstOrDefault(x => x.Id == dto.ClientId);
            if (faceClient is not null)
            {
                dto.ClientName = faceClient.Name;
            }
            //Employee
            var employee = employeeList.FirstOrDefault(x => x.Id == dto.EmployeeId);
            if (employee is not null)
            {
                dto.IsEdu = employee.IsEdu; // 是否教育人员通过人员数据动态赋值
            }
            //Department
            var department = departmentList.FirstOrDefault(x => x.Id == dto.DepartmentId);
            if (department is not null)
            {
                dto.DepartmentName = department.Name;
            }
            //EmployeeType
            var employeeType = employeeTypeList.FirstOrDefault(x => x.Id == dto.EmployeeTypeId);
            if (employeeType is not null)
            {
                dto.EmployeeTypeName = employeeType.Name;
            }
        }

        return dtos;
    }

    public virtual async Task<FaceRecordDto> GetCurrentAsync(string deviceNo)
    {
        // Switching to the host tenant and disabling the multi-tenant filter lets the
        // device-number lookup match records from every tenant. Both scopes end when the method
        // returns.
        using (CurrentTenant.Change(null))
        {
            using (DataFilter.Disable<IMultiTenant>())
            {
                var query = (await _repository.GetQueryableAsync())
                    .Where(x => x.DeviceNo == deviceNo)
                    .OrderByDescending(x => x.RecordTime);
                var entity = await _repository.AsyncExecuter.FirstOrDefaultAsync(query);
                if (entity is null)
                {
                    // When the device has no record, the placeholder carries the device number and
                    // an empty employee id.
                    return GetDefaultRecord(deviceNo);
                }
                return await MapToGetOutputDtoAsync(entity);
            }
        }
    }

    #region 人脸客户机 - 人员考勤 - 最新

    public virtual async Task<FaceRecordDto> GetEmployeeLastAsync(Guid employeeId)
    {
        // A cache miss means there is no known last record, so a placeholder is returned. On a
        // hit, the cached id is loaded through GetEntityByIdAsync and mapped.
        var recordEmployee = await _recordEmployeeCache.GetAsync(employeeId);
        if (recordEmployee is null)
        {
            return GetDefaultRecord(employeeId:employeeId);
        }
        var entity = await GetEntityByIdAsync(recordEmployee.LastRecordId);
        return await MapToGetOutputDtoAsync(entity);
    }

    /// <summary>
    /// The placeholder uses Guid.Empty as the employee id unless one is given, an empty name, a
    /// fixed default image and the current local time.
    /// </summary>
    private FaceRecordDto GetDefaultRecord(string deviceNo = "",Guid? employeeId = null)
    {
        return new FaceRecordDto()
        {
            EmployeeId = employeeId ?? Guid.Empty,// 未知
            EmployeeName = "",
            FaceImageUrl = "https://cdn.face-assets.example/face/default.jpg",
            RecordTime = DateTime.Now,
            DeviceNo = deviceNo
        };
    }

    #endregion


    #region 人脸客户机 - 今日 - 进出人数统计

    /// <summary>
    /// All counts employees in the employee repository who are authorized on at least one client in
    /// the group. In and Out count raw records since local midnight, so someone passing twice
    /// counts twice. Current counts employees whose latest direction today is In. Example: A goes
    /// in at 08:00, out at 12:00 and in at 13:00, and B goes in at 09:00; this gives In 3, Out 1,
    /// Current 2.
    /// </summary>
    public virtual async Task<FacePersonNumberDto> GetTodayCountAsync(Guid groupId)
    {
        var faceClientList = await _clientRepository.GetListAsync(x => x.GroupId == groupId);
        var faceClientIdList = faceClientList.Select(x => x.Id).ToList();

        // Grouping by EmployeeId yields each authorized employee once, even when that employee is
        // authorized on several clients in the group.
        var faceEmployeeAuthorizationQ = (await _faceEmployeeAuthorizationRepository.GetQueryableAsync())
            .Where(x => faceClientIdList.Contains(x.ClientId))
            .GroupBy(x => x.EmployeeId)
            .Select(g => g.Key);

        var authorizationEmployeeIdList = await _faceEmployeeAuthorizationRepository.AsyncExecuter.ToListAsync(faceEmployeeAuthorizationQ);

        var employeeQ = (await _employeeRepository.GetQueryableAsync())
            .Where(x => authorizationEmployeeIdList.Contains(x.Id));
        // 员工可查看的总人数
        var all = await _employeeRepository.AsyncExecuter.CountAsync(employeeQ);
        // DateTime.Today is local midnight, so "today" follows the server's local clock.
        var recordList = await _repository.GetListAsync(x => x.GroupId == groupId && x.RecordTime >= DateTime.Today);
        var recordDict = new Dictionary<Guid, FaceDirection>();
        // Replaying records oldest first lets each later record overwrite an earlier one. The
        // dictionary therefore ends up holding each employee's most recent direction.
        foreach (var item in recordList.OrderBy(x=>x.RecordTime))
        {
            recordDict[item.EmployeeId] = item.Direction;
        }

        return new FacePersonNumberDto
        {
            All = all,
            In = recordList.Where(x => x.Direction == FaceDirection.In).Count(),
            Out = recordList.Where(x => x.Direction == FaceDirection.Out).Count(),
            Current = recordDict.Where(x=>x.Value == FaceDirection.In).Count()
        };
    }

    #endregion


    #region 人员考情 - 今日 - 日志 - Excel
    /// <summary>
    /// Not paged: returns every matching record, with the same filters, newest-first sort and name
    /// filling as the paged list.
    /// </summary>
    public async Task<ListResultDto<FaceRecordDto>> GetAllListAsync(FaceRecordRequestDto input)
    {
        var query = await CreateMyFilteredQueryAsync(input);
        query = ApplyDefaultSorting(query);
        var entities = await AsyncExecuter.ToListAsync(query);
        return new ListResultDto<FaceRecordDto>(
            await MapToGetListOutputDtosAsync(entities)
        );
    }
    #endregion
}
