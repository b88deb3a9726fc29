/*
 * Wires persistence. ConfigureServices registers FaceDbContext, OnModelCreating lists the nine
 * entity types it maps, and each of the nine repository interfaces gets an EfCoreRepository over
 * that same context, so all repositories share one database. OnApplicationInitialization resolves
 * the context, so it depends on the registration made in ConfigureServices.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.Modularity;
using Zalvotia.Ics.Face.Authorizations;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Records;
using Zalvotia.Ics.OrganizationUnit;
using Zalvotia.Ics.OrganizationUnit.Departments;
using Zalvotia.Ics.OrganizationUnit.Employees;

namespace Zalvotia.Ics.Face.EntityFrameworkCore;

/// <summary>
/// Stores the Face module and the OrganizationUnit entities it reads in one SQLite database, named by
/// the connection string "Default"; the schema is created at start.
/// </summary>
[DependsOn(typeof(FaceDomainModule), typeof(OrganizationUnitDomainModule))]
public class FaceEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Reads the ConnectionStrings:Default key from configuration.
        var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
        // AddDbContext registers the context as scoped, so each DI scope gets its own context
        // instance.
        context.Services.AddDbContext<FaceDbContext>(options => options.UseSqlite(connectionString));
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        // The context is scoped, so it is resolved from a scope opened here and disposed with it,
        // not from the root provider.
        using var scope = context.ServiceProvider.CreateScope();
        // EnsureCreated does nothing when the database already has tables, so a later model change
        // is not applied to an existing file.
        scope.ServiceProvider.GetRequiredService<FaceDbContext>().Database.EnsureCreated();
    }
}

public class FaceDbContext(DbContextOptions<FaceDbContext> options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Registering each type here is what puts it in the model. With nothing configured beyond
        // that, EF Core conventions choose the tables, the Id key and the columns.
        builder.Entity<FaceClient>();
        builder.Entity<FaceClientGroup>();
        builder.Entity<FaceClientCopy>();
        builder.Entity<FaceAttendanceSetting>();
        builder.Entity<FaceEmployeeAuthorization>();
        builder.Entity<FaceRecord>();
        builder.Entity<Department>();
        builder.Entity<Employee>();
        builder.Entity<EmployeeType>();
    }
}

/// <summary>
/// Each repository binds one entity to FaceDbContext; the base class supplies all the queries.
/// </summary>
public class FaceClientRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, FaceClient, Guid>(serviceProvider), IFaceClientRepository;

public class FaceClientGroupRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, FaceClientGroup, Guid>(serviceProvider), IFaceClientGroupRepository;

public class FaceClientCopyRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, FaceClientCopy, Guid>(serviceProvider), IFaceClientCopyRepository;

public class FaceAttendanceSettingRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, FaceAttendanceSetting, Guid>(serviceProvider), IFaceAttendanceSettingRepository;

public class FaceEmployeeAuthorizationRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, FaceEmployeeAuthorization, Guid>(serviceProvider), IFaceEmployeeAuthorizationRepository;

public class FaceRecordRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, FaceRecord, Guid>(serviceProvider), IFaceRecordRepository;

public class DepartmentRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, Department, Guid>(serviceProvider), IDepartmentRepository;

public class EmployeeRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, Employee, Guid>(serviceProvider), IEmployeeRepository;

public class EmployeeTypeRepository(IServiceProvider serviceProvider) : EfCoreRepository<FaceDbContext, EmployeeType, Guid>(serviceProvider), IEmployeeTypeRepository;
