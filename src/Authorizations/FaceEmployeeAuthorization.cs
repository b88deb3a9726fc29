/*
 * Declares the authorization entity and its repository. The entity is tenant-scoped and
 * soft-deletable, and keeps its own copy of the employee fields next to the EmployeeId and
 * ClientId it links.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Face.Authorizations;

/// <summary>
/// A grant that lets an employee pass one device, holding a copy of the employee's details.
/// </summary>
public class FaceEmployeeAuthorization : Entity<Guid>, IMultiTenant, ISoftDelete
{
    /// <summary>
    /// TenantId and IsDeleted have protected setters, so mapping from input DTOs leaves them
    /// untouched.
    /// </summary>
    public Guid? TenantId { get; protected set; }
    public bool IsDeleted { get; protected set; }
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

public interface IFaceEmployeeAuthorizationRepository : IRepository<FaceEmployeeAuthorization, Guid>;
