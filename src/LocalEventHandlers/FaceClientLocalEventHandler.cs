/*
 * Reacts to ABP local events raised when a FaceClient entity changes by logging the changed
 * client's device number. ABP registers the handler for dependency injection through its marker
 * interface, and the local event bus calls HandleEventAsync with the event data.
 */
using Zalvotia.Ics.Face.Authorizations;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Face.LocalEventHandlers
{
    public class FaceClientLocalEventHandler :
        ILocalEventHandler<EntityChangedEventData<Clients.FaceClient>>,
        ITransientDependency
    {
        private readonly ILogger<FaceClientLocalEventHandler> _logger;
        private readonly IFaceEmployeeAuthorizationRepository _faceEmployeeAuthorizationRepository;

        public FaceClientLocalEventHandler(
            ILogger<FaceClientLocalEventHandler> logger,
            IFaceEmployeeAuthorizationRepository faceEmployeeAuthorizationRepository

            )
        {
            _logger = logger;
            _faceEmployeeAuthorizationRepository = faceEmployeeAuthorizationRepository;

        }

        /// <summary>
        /// Runs for creation, update and deletion alike, because ABP's created, updated and deleted
        /// event data all derive from EntityChangedEventData.
        /// </summary>
        public async Task HandleEventAsync(EntityChangedEventData<Clients.FaceClient> eventData)
        {
            var entity = eventData.Entity;
            // The "{0}" placeholder is filled positionally with DeviceNo.
            _logger.LogInformation("[FaceClientLocalEventHandler] {0}",entity.DeviceNo);
        }
    }
}
