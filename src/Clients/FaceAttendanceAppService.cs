/*
 * Serves read-only face attendance records, both through the paged list and through extra queries
 * for a device's latest record, an employee's last record, today's head counts and an unpaged
 * filtered list. Every list path goes through CreateMyFilteredQueryAsync, then
 * ApplyDefaultSorting, then MapToGetListOutputDtosAsync, which fills in names from the client,
 * department and employee type tables and the IsEdu flag from the employee table. When the lookups
 * find nothing, a default record built by GetDefaultRecord is returned instead.
 */
using Zalvotia.Ics.Face.Authorizations;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Enums;
using Zalvotia.Ics.Face.Records;
using Zalvotia.Ics.Face.Records.Ctos;
using Zalvotia.Ics.Face.Records.Dtos;
using Zalvotia.Ics.OrganizationUnit.Departments;
using Zalvotia.Ics.OrganizationUnit.Employees;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Threading;

namespace Zalvotia.Ics.Face.Clients;

public class FaceAttendanceAppService(
      IFaceRecordRepository repository,
      IFaceClientRepository clientRepository,
      IDepartmentRepository departmentRepository,
      IEmployeeRepository employeeRepository,
      IEmployeeTypeRepository employeeTypeRepository,
      IDistributedCache<FaceRecordEmployeeCto, Guid> recordEmployeeCache,
      IFaceEmployeeAuthorizationRepository faceEmployeeAuthorizationRepository
      ) : ReadOnlyAppService<
          FaceRecord,
          FaceRecordDto,
          Guid,
          FaceRecordPagedAndSortedResultRequestDto>(repository)
{
   private readonly IFaceRecordRepository _repository = repository;
   private readonly IFaceClientRepository _clientRepository = clientRepository;
   private readonly IDepartmentRepository _departmentRepository = departmentRepository;
   private readonly IEmployeeRepository _employeeRepository = employeeRepository;
   private readonly IEmployeeTypeRepository _employeeTypeRepository = employeeTypeRepository;
   /// <summary>
   /// Keyed by employee id. Only LastRecordId is read from an entry, and GetEmployeeLastAsync uses
   /// it to find that employee's latest record.
   /// </summary>
   private readonly IDistributedCache<FaceRecordEmployeeCto, Guid> _recordEmployeeCache = recordEmployeeCache;
   private readonly IFaceEmployeeAuthorizationRepository _faceEmployeeAuthorizationRepository = faceEmployeeAuthorizationRepository;

   /// <summary>
   /// Shared filter for paged and unpaged lists. Repeated records are always excluded, and each
   /// other condition applies only when its input field is set. StartTime is inclusive and EndTime
   /// exclusive, EmployeeName is a substring match, and only StrangerType.Not narrows the result,
   /// by dropping records whose EmployeeId is Guid.Empty.
   /// </summary>
   protected virtual async Task<IQueryable<FaceRecord>> CreateMyFilteredQueryAsync(
      IFaceRecordRequestDto input)
   {
      Logger.LogError(nameof(CreateMyFilteredQueryAsync));
      return (await ReadOnlyRepository.GetQueryableAsync())
         .Where(x => !x.IsRepeated)
         .WhereIf(!string.IsNullOrEmpty(input.ModuleCode), x => x.ModuleCode == input.ModuleCode)
         .WhereIf(input.ClientId != null, x => x.ClientId == input.ClientId)
         .WhereIf(input.StartTime != null, x => x.RecordTime >= input.StartTime)
         .WhereIf(input.EndTime != null, x => x.RecordTime < input.EndTime)
         .WhereIf(input.GroupId != null, x => x.GroupId == input.GroupId)
         .WhereIf(input.DepartmentId != null, x => x.DepartmentId == input.DepartmentId)
         .WhereIf(input.EmployeeTypeId != null, x => x.EmployeeTypeId == input.EmployeeTypeId)
         .WhereIf(input.EmployeeName != null, x => x.EmployeeName.Contains(input.EmployeeName))
         .WhereIf(input.StrangerType == FaceRecordStrangerType.Not, x => x.EmployeeId != Guid.Empty);
   }

   /// <summary>
   /// Sends paged requests through the same filter as GetAllListAsync, so both return the same set
   /// of records.
   /// </summary>
   protected override async Task<IQueryable<FaceRecord>> CreateFilteredQueryAsync(
      FaceRecordPagedAndSortedResultRequestDto input)
   {
      Logger.LogError(nameof(CreateFilteredQueryAsync));
      return await CreateMyFilteredQueryAsync(input);
   }

   /// <summary>
   /// Newest first. The base class uses this only when the request gives no sorting.
   /// </summary>
   protected override IQueryable<FaceRecord> ApplyDefaultSorting(IQueryable<FaceRecord> query)
   {
      Logger.LogError(nameof(ApplyDefaultSorting));

      return query.OrderByDescending(x => x.RecordTime);
   }

   protected override async Task<List<FaceRecordDto>> MapToGetListOutputDtosAsync(List<FaceRecord> entities)
   {
      Logger.LogError(nameof(MapToGetListOutputDtosAsync));

      // Loads these four tables in full on each call, whatever the page size, and then joins them
      // in memory to the mapped DTOs.
      var clientList = await _clientRepository.GetListAsync();
      var employeeList = await _employeeRepository.GetListAsync();
      var departmentList = await _departmentRepository.GetListAsync();
      var employeeTypeList = await _employeeTypeRepository.GetListAsync();

      var list = await base.MapToGetListOutputDtosAsync(entities);

      // A DTO whose id has no match keeps whatever the base mapping gave it for that field.
      foreach (var dto in list)
      {
         var client = clientList.FirstOrDefault(x => x.Id == dto.ClientId);
         if (client != null)
         {
            dto.ClientName = client.Name;
         }

         var employee = employeeList.FirstOrDefault(x => x.Id == dto.EmployeeId);
         if (employee != null)
         {
            dto.IsEdu = employee.IsEdu;
         }

         var department = departmentList.FirstOrDefault(x => x.Id == dto.DepartmentId);
         if (department != null)
         {
            dto.DepartmentName = department.Name;
         }

         EmployeeType? employeeType = employeeTypeList.FirstOrDefault(x => x.Id == dto.EmployeeTypeId);
         if (employeeType != null)
         {
            dto.EmployeeTypeName = employeeType.Name;
         }
      }

      return list;
   }

   /// <summary>
   /// 得到当前记录
   /// </summary>
   public virtual async Task<FaceRecordDto> GetCurrentAsync(string deviceNo)
   {
      Logger.LogError(nameof(GetCurrentAsync));
      // The tenant is switched to the host and the multi-tenant filter is turned off, so a device
      // number is matched across all tenants. Disposing both scopes puts the caller's tenant
      // context back.
      using (CurrentTenant.Change(null))
      {
         using (DataFilter.Disable<IMultiTenant>())
         {
            var queryable = (await _repository.GetQueryableAsync())
                .Where(x => x.DeviceNo == deviceNo)
                .OrderByDescending(x => x.RecordTime);
            // Takes the latest record for the device by RecordTime. If the device has none, a
            // default record carrying the device number is returned.
            var entity = await _repository.AsyncExecuter.FirstOrDefaultAsync(queryable);
            if (entity == null)
            {
               return GetDefaultRecord(deviceNo);
            }
            else
            {
               return await MapToGetOutputDtoAsync(entity);
            }
         }
      }
   }

   /// <summary>
   /// 获取员工最近一次记录
   /// </summary>
   public virtual async Task<FaceRecordDto> GetEmployeeLastAsync(Guid employeeId)
   {
      Logger.LogError(nameof(GetEmployeeLastAsync));
      // On a cache miss a default record is returned with the employee id, and no database lookup
      // is made.
      var cache = await _recordEmployeeCache.GetAsync(employeeId);
      if (cache == null)
      {
         return GetDefaultRecord(employeeId: employeeId);
      }

      var entity = await GetEntityByIdAsync(cache.LastRecordId);
      return await MapToGetOutputDtoAsync(entity);
   }

   /// <summary>
   /// Fills in placeholder values, and RecordTime is the local time now. With no employeeId,
   /// EmployeeId is set to Guid.Empty.
   /// </summary>
   private FaceRecordDto GetDefaultRecord(string deviceNo = "", Guid? employeeId = null)
   {
      Logger.LogError(nameof(GetDefaultRecord));
      return new()
      {
         EmployeeId = employeeId ?? Guid.Empty,
         EmployeeName = "",
         FaceImageUrl = "https://cdn.demo.example/face/default.jpg",
         RecordTime = DateTime.Now,
         DeviceNo = deviceNo,
      };
   }


   /// <summary>
   /// 今日人数
   /// </summary>
   public virtual async Task<FacePersonNumberDto> GetTodayCountAsync(Guid groupId)
   {
      Logger.LogError(nameof(GetTodayCountAsync));
      var clientList = await _clientRepository.GetListAsync(x => x.GroupId == groupId);
      var faceClientIdList = clientList.Select(x => x.Id).ToList();
      // Distinct ids of employees authorized on any client in the group. GroupBy removes employees
      // authorized on more than one of those clients.
      var authorizationEmployeeIdList = await _faceEmployeeAuthorizationRepository.AsyncExecuter.ToListAsync(
         (await _faceEmployeeAuthorizationRepository.GetQueryableAsync())
         .Where(x => faceClientIdList.Contains(x.ClientId))
         .Select(x => x.EmployeeId)
         .GroupBy(g => g)
         .Select(g => g.Key));
      var queryable = (await _employeeRepository.GetQueryableAsync())
                .Where(x => authorizationEmployeeIdList.Contains(x.Id));
      // All counts only those authorized ids that still exist in the employee table.
      var all = await _employeeRepository.AsyncExecuter.CountAsync(queryable);
      // Today means from local midnight, and the match is on GroupId, not on the client list.
      var list = await _repository.GetListAsync(x => x.GroupId == groupId && x.RecordTime >= DateTime.Today);
      var currentDic = new Dictionary<Guid, FaceDirection>();
      // Going in time order lets each employee's latest direction overwrite earlier ones. For
      // example, In at 08:00, Out at 12:00 and In at 13:00 leaves In, so that employee counts
      // toward Current.
      foreach (var item in list.OrderBy(x => x.RecordTime))
      {
         currentDic[item.EmployeeId] = item.Direction;
      }
      return new FacePersonNumberDto()
      {
         All = all,
         In = list.Where(x => x.Direction == FaceDirection.In).Count(),
         Out = list.Where(x => x.Direction == FaceDirection.Out).Count(),
         Current = currentDic.Where(x => x.Value == FaceDirection.In).Count(),
      };
   }

   /// <summary>
   /// 获取列表
   /// </summary>
   public async Task<ListResultDto<FaceRecordDto>> GetAllListAsync(FaceRecordRequestDto input)
   {
      Logger.LogError(nameof(GetAllListAsync));
      // Same filter, sorting and enrichment as the paged list, but every matching record is
      // returned, with no paging.
      var query = await CreateMyFilteredQueryAsync(input);

      query = ApplyDefaultSorting(query);

      var records = await AsyncExecuter.ToListAsync(query);

      return new ListResultDto<FaceRecordDto>(await MapToGetListOutputDtosAsync(records));
   }
}
