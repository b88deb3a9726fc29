/*
 * A department entity holding only a name, with its repository; it carries no tenant or
 * soft-delete flag.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.OrganizationUnit.Departments;

public class Department : Entity<Guid>
{
    public string Name { get; set; } = "";
}

public interface IDepartmentRepository : IRepository<Department, Guid>;
