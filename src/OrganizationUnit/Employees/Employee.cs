/*
 * Declares the employee entity, which is tenant-scoped and soft-deletable, along with a name-only
 * employee type and repositories for both.
 */
using System;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.OrganizationUnit.Employees;

public class Employee : Entity<Guid>, IMultiTenant, ISoftDelete
{
    public Guid? TenantId { get; protected set; }
    public bool IsDeleted { get; protected set; }
    /// <summary>
    /// Creation and modification times have protected setters, so mapping from input leaves them at
    /// their defaults.
    /// </summary>
    public DateTime CreationTime { get; protected set; }
    public DateTime? LastModificationTime { get; protected set; }
    /// <summary>
    /// FaceEmployeeAuthorization repeats these fields from DepartmentId through Gender, but not
    /// IsEdu.
    /// </summary>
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
    public bool IsEdu { get; set; }
}

public interface IEmployeeRepository : IRepository<Employee, Guid>;

public class EmployeeType : Entity<Guid>
{
    public string Name { get; set; } = "";
}

public interface IEmployeeTypeRepository : IRepository<EmployeeType, Guid>;
