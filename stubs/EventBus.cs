// Stand-in for Volo.Abp.EventBus (not served). There is no message broker: the distributed bus hands each
// event to the in-process local handlers, and a local handler is called for every event assignable to the
// event type it handles, resolved from the scope that published it.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Volo.Abp.EventBus
{
    public interface ILocalEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public class AbpLocalEventBusOptions
    {
        public List<Type> Handlers { get; } = new();
    }

    public class AbpEventBusModule : AbpModule
    {
        // Runs after every module has registered its services, so all handler classes are known.
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var handlers = context.Services.Where(d => !d.IsKeyedService && d.ImplementationType != null)
                .Select(d => d.ImplementationType!).Where(t => HandledEvents(t).Any()).Distinct().ToList();
            Configure<AbpLocalEventBusOptions>(options => options.Handlers.AddRange(handlers));
        }

        internal static IEnumerable<Type> HandledEvents(Type handlerType) => handlerType.GetInterfaces()
            .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ILocalEventHandler<>))
            .Select(i => i.GenericTypeArguments[0]);
    }

    public class LocalEventBus(IServiceProvider serviceProvider, IOptions<AbpLocalEventBusOptions> options) : ITransientDependency
    {
        public async Task PublishAsync(object eventData)
        {
            foreach (var handlerType in options.Value.Handlers)
            {
                foreach (var eventType in AbpEventBusModule.HandledEvents(handlerType).Where(t => t.IsInstanceOfType(eventData)))
                {
                    var handler = serviceProvider.GetRequiredService(handlerType);
                    var method = typeof(ILocalEventHandler<>).MakeGenericType(eventType).GetMethod("HandleEventAsync")!;
                    await (Task)method.Invoke(handler, BindingFlags.DoNotWrapExceptions, null, [eventData], null)!;
                }
            }
        }
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class;
    }

    public class DistributedEventBus(LocalEventBus localEventBus) : IDistributedEventBus, ITransientDependency
    {
        public Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class => localEventBus.PublishAsync(eventData);
    }
}
