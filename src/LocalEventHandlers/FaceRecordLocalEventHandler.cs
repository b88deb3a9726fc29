/*
 * Handles the local created event of a FaceRecord by writing the record's id to the cache under
 * its EmployeeId. A later record for the same employee overwrites the earlier entry.
 */
using System.Threading.Tasks;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Zalvotia.Ics.Face.Records;
using Zalvotia.Ics.Face.Records.Ctos;

namespace Zalvotia.Ics.Face.LocalEventHandlers;

/// <summary>
/// Keeps each employee's last created record in the cache that GetEmployeeLastAsync reads.
/// </summary>
public class FaceRecordLocalEventHandler(IDistributedCache<FaceRecordEmployeeCto, System.Guid> recordEmployeeCache) :
    ILocalEventHandler<EntityCreatedEventData<FaceRecord>>,
    ITransientDependency
{
    /// <summary>
    /// Strangers all share the EmployeeId Guid.Empty, so they all write one entry.
    /// </summary>
    public virtual Task HandleEventAsync(EntityCreatedEventData<FaceRecord> eventData) =>
        recordEmployeeCache.SetAsync(eventData.Entity.EmployeeId, new FaceRecordEmployeeCto { LastRecordId = eventData.Entity.Id });
}
