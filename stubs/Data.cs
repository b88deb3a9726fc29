// Stand-in for Volo.Abp.Data (not served): data filters (IMultiTenant, ISoftDelete) that a scope can switch off.
using System.Collections.Immutable;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Data;

public interface IDataFilter
{
    IDisposable Disable<TFilter>() where TFilter : class;
    bool IsEnabled<TFilter>() where TFilter : class;
}

public class DataFilter : IDataFilter, ISingletonDependency
{
    private readonly AsyncLocal<ImmutableHashSet<Type>?> _disabled = new();

    public IDisposable Disable<TFilter>() where TFilter : class
    {
        var parent = _disabled.Value;
        _disabled.Value = (parent ?? ImmutableHashSet<Type>.Empty).Add(typeof(TFilter));
        return new DisposeAction(() => _disabled.Value = parent);
    }

    /// <summary>
    /// Filters count as enabled unless disabled here; ABP can also configure a filter to be off by
    /// default.
    /// </summary>
    public bool IsEnabled<TFilter>() where TFilter : class => _disabled.Value?.Contains(typeof(TFilter)) != true;
}
