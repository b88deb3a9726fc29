/*
 * Module that wires up the face application layer. It brings in the domain, contracts, DDD,
 * AutoMapper, caching and organization-unit modules, then registers this assembly's AutoMapper
 * profiles.
 */
using Zalvotia.Ics.OrganizationUnit;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Caching;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Face;

[DependsOn(
    typeof(FaceDomainModule),
    typeof(FaceApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(AbpCachingModule),
    typeof(OrganizationUnitDomainModule)
)]
public class FaceApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Registers an object mapper scoped to this module, which FaceAppService selects through
        // ObjectMapperContext.
        context.Services.AddAutoMapperObjectMapper<FaceApplicationModule>();
        // Passing true validates every profile in this assembly, so an unmapped destination member
        // fails at startup instead of at call time.
        Configure<AbpAutoMapperOptions>(options => { options.AddMaps<FaceApplicationModule>(true); });
    }
}
