/*
 * Carries authorizations across the application-service boundary. The read shape adds department
 * and type names, and the create/update shape carries every employee detail that the entity
 * stores.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Face.Authorizations.Dtos;

public class FaceEmployeeAuthorizationDto : EntityDto<Guid>
{
    public Guid EmployeeId { get; set; }
    public Guid ClientId { get; set; }
    public int Status { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// The entity stores only DepartmentId and TypeId, so these names have no same-named source on
    /// it.
    /// </summary>
    public string? DepartmentName { get; set; }
    public string? TypeName { get; set; }
}

public class CreateUpdateFaceEmployeeAuthorizationDto
{
    public Guid EmployeeId { get; set; }
    public Guid ClientId { get; set; }
    public int Status { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? TypeId { get; set; }
    public string Name { get; set; } = "";
    public string? Code { get; set; }
    public string? HeadImageUrl { get; set; }
    public string? IdCard { get; set; }
    public string? Phone { get; set; }
    public string? CardNo { get; set; }
    public string? SpecialNo { get; set; }
    public int Gender { get; set; }
    public long ServerVersion { get; set; }
}
