/*
 * Declares the device entity and the entities tied to it by GroupId or ClientId (groups, copies
 * and attendance direction settings), each with a repository interface, plus the binding manager
 * contract. Only FaceClient is tenant-scoped; groups, copies and settings carry no TenantId.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Face.Enums;

namespace Zalvotia.Ics.Face.Clients;

/// <summary>
/// A face-recognition device, bound to at most one record (BindId) of one module (ModuleCode).
/// </summary>
public class FaceClient : Entity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; protected set; }
    public string Name { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public string? ModuleCode { get; set; }
    public Guid BindId { get; set; }
    /// <summary>
    /// Nullable, so a device may be in no group.
    /// </summary>
    public Guid? GroupId { get; set; }
    public int AuthorizationCount { get; set; }
    public DateTime? LastAuthorizationTime { get; set; }
}

public interface IFaceClientRepository : IRepository<FaceClient, Guid>;

public class FaceClientGroup : Entity<Guid>
{
    public string Name { get; set; } = "";
    public string? ModuleCode { get; set; }
}

public interface IFaceClientGroupRepository : IRepository<FaceClientGroup, Guid>;

public class FaceClientCopy : Entity<Guid>
{
    public Guid ClientId { get; set; }
    public string Name { get; set; } = "";
}

public interface IFaceClientCopyRepository : IRepository<FaceClientCopy, Guid>;

public class FaceAttendanceSetting : Entity<Guid>
{
    public Guid ClientId { get; set; }
    public FaceDirection Direction { get; set; }
}

public interface IFaceAttendanceSettingRepository : IRepository<FaceAttendanceSetting, Guid>;

public interface IFaceClientManager
{
    /// <summary>
    /// Takes the same arguments as IFaceClientAppService.BindAsync, with a nullable device id.
    /// </summary>
    Task BindAsync(Guid? faceClientId, string moduleCode, Guid bindId);
}
