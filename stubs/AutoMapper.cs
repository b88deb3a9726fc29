// Stand-in for Volo.Abp.AutoMapper and Volo.Abp.ObjectMapping (not served): the object mapper over AutoMapper.
// Members without a public setter (Id, TenantId, audit fields: the framework's) are left out of mapping, and
// the profiles of an assembly added with AddMaps(validate: true) are asserted valid at start-up.
using System.Reflection;
using AutoMapper;
using AutoMapper.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<Assembly> Assemblies { get; } = new();
        public List<Type> ValidatedProfiles { get; } = new();

        public void AddMaps<TModule>(bool validate = false)
        {
            var assembly = typeof(TModule).Assembly;
            Assemblies.Add(assembly);
            if (validate) ValidatedProfiles.AddRange(assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Profile)) && !t.IsAbstract));
        }
    }

    public class AbpAutoMapperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton(provider => new MapperConfiguration(config =>
            {
                config.AddMaps(provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value.Assemblies);
                config.Internal().ForAllMaps((typeMap, map) =>
                {
                    foreach (var property in typeMap.DestinationType.GetProperties().Where(p => p.SetMethod is { IsPublic: false }))
                        map.ForMember(property.Name, member => member.Ignore());
                });
            }));
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            var configuration = context.ServiceProvider.GetRequiredService<MapperConfiguration>();
            foreach (var profile in context.ServiceProvider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value.ValidatedProfiles)
                configuration.Internal().AssertConfigurationIsValid(profile.FullName!);
        }
    }

    public class AutoMapperObjectMapper(MapperConfiguration configuration) : IObjectMapper
    {
        private readonly IMapper _mapper = configuration.CreateMapper();

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => _mapper.Map(source, destination);
    }

    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            // TContext is not used. Each call registers the one shared IObjectMapper, whereas ABP
            // registers a mapper tied to the given context.
            services.AddSingleton<IObjectMapper, AutoMapperObjectMapper>();
            return services;
        }
    }
}
