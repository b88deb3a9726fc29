/*
 * Holds the request and response shapes for devices, device groups, device copies and per-device
 * attendance direction. Read shapes inherit Id from EntityDto. The input shapes have no Id,
 * because update takes the id as a separate argument.
 */
using System;
using Volo.Abp.Application.Dtos;
using Zalvotia.Ics.Face.Enums;

namespace Zalvotia.Ics.Face.Clients.Dtos;

public class FaceClientDto : EntityDto<Guid>
{
    public string Name { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public string? ModuleCode { get; set; }
    public Guid BindId { get; set; }
    public Guid? GroupId { get; set; }
    /// <summary>
    /// FaceClient stores only GroupId, so this name has no same-named source on the entity.
    /// </summary>
    public string? GroupName { get; set; }
    public int AuthorizationCount { get; set; }
    public DateTime? LastAuthorizationTime { get; set; }
}

public class CreateUpdateFaceClientDto
{
    public string Name { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public string? ModuleCode { get; set; }
    public Guid BindId { get; set; }
    public Guid? GroupId { get; set; }
    /// <summary>
    /// The input also accepts AuthorizationCount and LastAuthorizationTime, so a plain create or
    /// update can overwrite these values.
    /// </summary>
    public int AuthorizationCount { get; set; }
    public DateTime? LastAuthorizationTime { get; set; }
}

public class FaceClientGroupDto : EntityDto<Guid>
{
    public string Name { get; set; } = "";
    public string? ModuleCode { get; set; }
}

public class CreateUpdateFaceClientGroupDto
{
    public string Name { get; set; } = "";
}

public class FaceClientCopyDto : EntityDto<Guid>
{
    public Guid ClientId { get; set; }
    public string Name { get; set; } = "";
}

public class CreateFaceClientCopyDto
{
    public Guid ClientId { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// Create and update inputs for copies are separate classes with identical fields, because
/// IFaceClientCopyAppService takes both as type arguments.
/// </summary>
public class UpdateFaceClientCopyDto
{
    public Guid ClientId { get; set; }
    public string Name { get; set; } = "";
}

public class FaceAttendanceSettingDto : EntityDto<Guid>
{
    public Guid ClientId { get; set; }
    public FaceDirection Direction { get; set; }
}

public class CreateUpdateFaceAttendanceSettingDto
{
    public Guid ClientId { get; set; }
    public FaceDirection Direction { get; set; }
}
