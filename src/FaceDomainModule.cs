/*
 * Declares the domain module, which depends on event bus and caching, and an empty contracts
 * module.
 */
using Volo.Abp.Caching;
using Volo.Abp.EventBus;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Face;

[DependsOn(typeof(AbpEventBusModule), typeof(AbpCachingModule))]
public class FaceDomainModule : AbpModule;

public class FaceApplicationContractsModule : AbpModule;
