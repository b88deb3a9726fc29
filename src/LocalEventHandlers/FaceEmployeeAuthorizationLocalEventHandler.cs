/*
 * Maintains face employee authorizations through their lifecycle. On creation, the record is
 * filled with a copy of its employee's profile fields and a ServerVersion taken from the
 * employee's latest timestamp, matching the copy the employee handler makes on edits. On any
 * change, a FaceEmployeeAuthorizationEto carrying ids, status and the deleted flag is published to
 * the distributed bus. The owning face client's AuthorizationCount and LastAuthorizationTime are
 * then refreshed inside the authorization's tenant.
 */
using Zalvotia.Ics.Face.Authorizations;
using Zalvotia.Ics.Face.Authorizations.Etos;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.OrganizationUnit.Employees;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Face.LocalEventHandlers;

public class FaceEmployeeAuthorizationLocalEventHandler :
    ILocalEventHandler<EntityCreatedEventData<FaceEmployeeAuthorization>>,
    ILocalEventHandler<EntityChangedEventData<FaceEmployeeAuthorization>>,
    ITransientDependency
{
    private readonly ILogger<FaceEmployeeAuthorizationLocalEventHandler> _logger;
    private readonly IDistributedEventBus _distributedEventBus;
    private readonly ICurrentTenant CurrentTenant;
    private readonly IFaceClientRepository _clientRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IFaceEmployeeAuthorizationRepository _repository;

    public FaceEmployeeAuthorizationLocalEventHandler(
        ILogger<FaceEmployeeAuthorizationLocalEventHandler> logger,
        ICurrentTenant currentTenant,
        IDistributedEventBus distributedEventBus,
        IFaceClientRepository clientRepository,
        IEmployeeRepository employeeRepository,
        IFaceEmployeeAuthorizationRepository repository)
    {
        _logger = logger;
        _distributedEventBus = distributedEventBus;
        CurrentTenant = currentTenant;
        _clientRepository = clientRepository;
        _employeeRepository = employeeRepository;
        _repository = repository;
    }

    /// <summary>
    /// Copies the employee's data onto the new authorization by editing the event's entity
    /// directly, with no save call of its own.
    /// </summary>
    public virtual async Task HandleEventAsync(EntityCreatedEventData<FaceEmployeeAuthorization> eventData)
    {
        var entity = eventData.Entity;

        var employee = await _employeeRepository.GetAsync(entity.EmployeeId);

        if (employee != null)
        {
            entity.DepartmentId = employee.DepartmentId;
            entity.TypeId = employee.TypeId;
            entity.Name = employee.Name;
            entity.Code = employee.Code;
            entity.HeadImageUrl = employee.HeadImageUrl;
            entity.IdCard = employee.IdCard;
            entity.Phone = employee.Phone;
            entity.CardNo = employee.CardNo;
            entity.SpecialNo = employee.SpecialNo;
            entity.Gender = employee.Gender;
            // A null LastModificationTime makes the comparison false, so an employee never edited
            // since creation gets its CreationTime as the version.
            var versionTime = employee.LastModificationTime > employee.CreationTime ? employee.LastModificationTime.Value : employee.CreationTime;
            entity.ServerVersion = new DateTimeOffset(versionTime).ToUnixTimeSeconds();
        }
    }

    public virtual async Task HandleEventAsync(EntityChangedEventData<FaceEmployeeAuthorization> eventData)
    {
        var entity = eventData.Entity;

        // Only identifiers, status and the deletion flag travel in the event; the copied employee
        // fields are not included.
        var eto = new FaceEmployeeAuthorizationEto()
        {
            Id = entity.Id,
            TenantId = entity.TenantId,
            EmployeeId = entity.EmployeeId,
            ClientId = entity.ClientId,
            Status = entity.Status,
            IsDeleted = entity.IsDeleted
        };

        // Publishing happens before the client lookup, so the event is sent even when no matching
        // client exists.
        await _distributedEventBus.PublishAsync(eto);

        // The tenant scope makes both the client lookup and the count see only rows of the
        // authorization's tenant.
        using (CurrentTenant.Change(entity.TenantId))
        {
            var client = await _clientRepository.FirstOrDefaultAsync(x => x.Id == entity.ClientId);

            if (client != null)
            {
                var query = await _repository.GetQueryableAsync();

                // The count is recomputed from the table rather than incremented, so each change
                // event writes the current figure. For example, three rows for this client give an
                // AuthorizationCount of 3.
                var count = await _repository.AsyncExecuter.CountAsync(query.Where(x => x.ClientId == client.Id));

                client.AuthorizationCount = count;
                // DateTime.Now is local server time, unlike the Unix-second versions above.
                client.LastAuthorizationTime = DateTime.Now;
            }
        }
    }
}
