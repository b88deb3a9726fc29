/*
 * Guards the uniqueness of a face client's DeviceNo across all tenants and forwards each accepted
 * change to other services. When a FaceClient changes, any other client with the same DeviceNo
 * makes the handler throw. Otherwise the entity is mapped to a FaceClientEto and published on the
 * distributed event bus.
 */
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Face.LocalEventHandlers;

public class FaceClientChangingLocalEventHandler :
    ILocalEventHandler<EntityChangedEventData<FaceClient>>,
    ITransientDependency
{
    private readonly IDataFilter _dataFilter;
    private readonly IFaceClientRepository _repository;
    private readonly IStringLocalizer<FaceResource> _localizer;
    private readonly IObjectMapper ObjectMapper;
    private readonly IDistributedEventBus _distributedEventBus;

    public FaceClientChangingLocalEventHandler(
        IDataFilter dataFilter,
        IFaceClientRepository repository,
        IStringLocalizer<FaceResource> localizer,
        IObjectMapper objectMapper,
        IDistributedEventBus distributedEventBus)
    {
        _dataFilter = dataFilter;
        _repository = repository;
        _localizer = localizer;
        ObjectMapper = objectMapper;
        _distributedEventBus = distributedEventBus;
    }

    public virtual async Task HandleEventAsync(EntityChangedEventData<FaceClient> eventData)
    {
        var entity = eventData.Entity;

        // The multi-tenant filter is switched off so that a DeviceNo taken in another tenant also
        // counts, and the using block turns the filter back on before publishing.
        using (_dataFilter.Disable<IMultiTenant>())
        {
            var query = await _repository.GetQueryableAsync();

            // Excluding the entity's own Id keeps a client that saves its unchanged DeviceNo from
            // matching itself.
            if (await _repository.AsyncExecuter.AnyAsync(query.Where(x => x.Id != entity.Id && x.DeviceNo == entity.DeviceNo)))
                throw new UserFriendlyException(_localizer["FaceClientDeviceNoHasBeenUsed", entity.DeviceNo], null, null, null, LogLevel.Warning);
        }

        // This is reached only when no duplicate was found, because the exception above ends the
        // handler and nothing is published.
        var eto = ObjectMapper.Map<FaceClient, FaceClientEto>(entity);
        await _distributedEventBus.PublishAsync(eto);
    }
}
