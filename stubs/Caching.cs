// Stand-in for Volo.Abp.Caching (not served): a typed cache over Microsoft.Extensions.Caching's distributed memory cache.
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Caching;

public class AbpCachingModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddDistributedMemoryCache();
        context.Services.AddSingleton(typeof(IDistributedCache<,>), typeof(DistributedCache<,>));
    }
}

public interface IDistributedCache<TCacheItem, TCacheKey> where TCacheItem : class
{
    Task<TCacheItem?> GetAsync(TCacheKey key);
    Task SetAsync(TCacheKey key, TCacheItem value);
}

public class DistributedCache<TCacheItem, TCacheKey>(IDistributedCache cache) : IDistributedCache<TCacheItem, TCacheKey>
    where TCacheItem : class
{
    /// <summary>
    /// Keys omit the tenant, so all tenants share entries. ABP's cache adds the current tenant's id
    /// to the key unless multi-tenancy is ignored.
    /// </summary>
    private static string Key(TCacheKey key) => typeof(TCacheItem).FullName + ":" + key;

    public async Task<TCacheItem?> GetAsync(TCacheKey key)
    {
        var bytes = await cache.GetAsync(Key(key));
        return bytes == null ? null : JsonSerializer.Deserialize<TCacheItem>(bytes);
    }

    public Task SetAsync(TCacheKey key, TCacheItem value) => cache.SetAsync(Key(key), JsonSerializer.SerializeToUtf8Bytes(value));
}
