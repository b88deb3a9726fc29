/*
 * Keeps face authorization records in step with the employee they belong to. Whenever an Employee
 * entity changes, every FaceEmployeeAuthorization with a matching EmployeeId is looked up within
 * the employee's tenant. If the employee is now marked deleted, those authorizations are deleted
 * in one batch. Otherwise the employee's profile fields are copied onto each authorization and its
 * ServerVersion is refreshed.
 */
using Zalvotia.Ics.Face.Authorizations;
using System;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Zalvotia.Ics.OrganizationUnit.Employees;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Face.LocalEventHandlers;

public class EmployeeLocalEventHandler :
    ILocalEventHandler<EntityChangedEventData<Employee>>,
    ITransientDependency
{
    private readonly ICurrentTenant CurrentTenant;
    private readonly IFaceEmployeeAuthorizationRepository _faceEmployeeAuthorizationRepository;

    public EmployeeLocalEventHandler(ICurrentTenant currentTenant, IFaceEmployeeAuthorizationRepository faceEmployeeAuthorizationRepository)
    {
        CurrentTenant = currentTenant;
        _faceEmployeeAuthorizationRepository = faceEmployeeAuthorizationRepository;
    }

    public virtual async Task HandleEventAsync(EntityChangedEventData<Employee> eventData)
    {
        var employee = eventData.Entity;

        // Switches to the employee's tenant so the repository query runs under that tenant's
        // filter, and disposing the scope restores the previous tenant.
        using (CurrentTenant.Change(employee.TenantId))
        {
            var list = await _faceEmployeeAuthorizationRepository.GetListAsync(x => x.EmployeeId == employee.Id);
            if (list != null && list.Count > 0)
            {
                // A deleted employee leaves nothing to update, so the authorizations are removed
                // and the copy loop is skipped.
                if (employee.IsDeleted)
                {
                    await _faceEmployeeAuthorizationRepository.DeleteManyAsync(list);

                    return;
                }

                // No update call follows the loop; the changed authorizations are written only
                // through whatever unit of work tracks them.
                foreach (var authorization in list)
                {
                    authorization.DepartmentId = employee.DepartmentId;
                    authorization.TypeId = employee.TypeId;
                    authorization.Name = employee.Name;
                    authorization.Code = employee.Code;
                    authorization.HeadImageUrl = employee.HeadImageUrl;
                    authorization.IdCard = employee.IdCard;
                    authorization.Phone = employee.Phone;
                    authorization.CardNo = employee.CardNo;
                    authorization.SpecialNo = employee.SpecialNo;
                    authorization.Gender = employee.Gender;
                    // LastModificationTime is nullable, and when it is null the comparison is
                    // false, so CreationTime is used. For example, an employee that has never been
                    // edited gets its creation time as the version.
                    var versionTime = employee.LastModificationTime > employee.CreationTime ? employee.LastModificationTime.Value : employee.CreationTime;
                    // ServerVersion is stored in Unix seconds, and a Local or Unspecified DateTime
                    // is read with the machine's local offset.
                    authorization.ServerVersion = new DateTimeOffset(versionTime).ToUnixTimeSeconds();
                }
            }
        }
    }
}
