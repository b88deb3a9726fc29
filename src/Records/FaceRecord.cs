/*
 * Declares the scan record entity and its repository. A record stores the device's name, number,
 * group and module, and the employee's name, department and type, alongside the ids.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Face.Enums;

namespace Zalvotia.Ics.Face.Records;

/// <summary>
/// One scan of a face by a device; an EmployeeId of Guid.Empty is a stranger.
/// </summary>
public class FaceRecord : Entity<Guid>, IMultiTenant
{
    /// <summary>
    /// Only TenantId has a protected setter, so the mapper skips it and maps every other property.
    /// </summary>
    public Guid? TenantId { get; protected set; }
    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public Guid? GroupId { get; set; }
    public string? ModuleCode { get; set; }
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";
    public Guid? DepartmentId { get; set; }
    public Guid? EmployeeTypeId { get; set; }
    public string? FaceImageUrl { get; set; }
    public DateTime RecordTime { get; set; }
    public FaceDirection Direction { get; set; }
    public bool IsRepeated { get; set; }
}

public interface IFaceRecordRepository : IRepository<FaceRecord, Guid>;
