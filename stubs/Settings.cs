// Stand-in for Volo.Abp.Settings (not served): a setting's value is read from configuration "Settings:{name}".
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Settings;

public interface ISettingProvider
{
    Task<string?> GetOrNullAsync(string name);
}

public class SettingProvider(IConfiguration configuration) : ISettingProvider, ITransientDependency
{
    public Task<string?> GetOrNullAsync(string name) => Task.FromResult(configuration["Settings:" + name]);
}
