/*
 * Hosts the face application and EF Core modules for tests, with configuration built in memory.
 * That configuration holds the SQLite connection string, the Face.AttendanceMode setting that the
 * settings stub reads, and the granted permissions as Permissions:0, Permissions:1 and so on.
 * Tests call StartAsync, resolve services with Get and switch tenant with Tenant. They read
 * broadcast events from the singleton EtoRecorder and log lines from the static LogRecorder list,
 * then dispose the app to shut the host down and delete its file.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Face.Authorizations.Etos;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.EntityFrameworkCore;

namespace Zalvotia.Ics.Face.Tests;

[DependsOn(typeof(FaceApplicationModule), typeof(FaceEntityFrameworkCoreModule))]
public class FaceTestModule : AbpModule
{
    /// <summary>
    /// Each host adds a new LogRecorder, but every instance writes to the one static list.
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context) =>
        context.Services.AddLogging(logging => logging.AddProvider(new LogRecorder()));
}

/// <summary>
/// The module booted in ABP's application host on a fresh SQLite file; each Get resolves from a new scope,
/// as one call of a caller would.
/// </summary>
public sealed class FaceTestApp : IAsyncDisposable
{
    /// <summary>
    /// This is the default grant when StartAsync gets null; tests pass a subset to check refusals.
    /// </summary>
    public static readonly string[] AllPermissions =
    [
        "Face.FaceClient.Create", "Face.FaceClient.Update", "Face.FaceClient.Delete",
        "Face.FaceClientGroup.Create", "Face.FaceClientGroup.Update", "Face.FaceClientGroup.Delete",
        "Face.FaceClientCopy", "Face.FaceClientCopy.Create", "Face.FaceClientCopy.Update", "Face.FaceClientCopy.Delete"
    ];

    private readonly string _file = Path.Combine(Path.GetTempPath(), $"face-test-{Guid.NewGuid()}.db");
    private IAbpApplicationWithInternalServiceProvider _application = default!;

    public static async Task<FaceTestApp> StartAsync(string[]? permissions = null, string attendanceMode = "0")
    {
        var app = new FaceTestApp();
        var settings = new Dictionary<string, string?>
        {
            ["ConnectionStrings:Default"] = $"Data Source={app._file}",
            ["Settings:Face.AttendanceMode"] = attendanceMode,
            ["Abp:Telemetry:IsEnabled"] = "false"
        };
        var granted = permissions ?? AllPermissions;
        // For example, ["Face.FaceClient.Create"] becomes Permissions:0 = Face.FaceClient.Create.
        for (var i = 0; i < granted.Length; i++) settings[$"Permissions:{i}"] = granted[i];
        app._application = await AbpApplicationFactory.CreateAsync<FaceTestModule>(options =>
            options.Services.ReplaceConfiguration(new ConfigurationBuilder().AddInMemoryCollection(settings).Build()));
        await app._application.InitializeAsync();
        return app;
    }

    /// <summary>
    /// Each call opens a new scope, so services from two calls share no scoped state.
    /// </summary>
    public T Get<T>() where T : notnull => _application.ServiceProvider.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// The tenant is held in an AsyncLocal of a singleton, so it applies to the caller's async flow
    /// until the returned handle is disposed, which restores the previous tenant.
    /// </summary>
    public IDisposable Tenant(Guid? tenantId) => Get<ICurrentTenant>().Change(tenantId);

    public List<object> Published => Get<EtoRecorder>().Events;

    public async ValueTask DisposeAsync()
    {
        await _application.ShutdownAsync();
        _application.Dispose();
        // Pooled connections would keep the file open, so they are closed before the delete.
        SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }
}

/// <summary>
/// Receives what the module broadcasts.
/// </summary>
public class EtoRecorder : ILocalEventHandler<FaceClientEto>, ILocalEventHandler<FaceEmployeeAuthorizationEto>, ISingletonDependency
{
    public List<object> Events { get; } = new();

    public Task HandleEventAsync(FaceClientEto eventData) => Record(eventData);

    public Task HandleEventAsync(FaceEmployeeAuthorizationEto eventData) => Record(eventData);

    private Task Record(object eventData)
    {
        Events.Add(eventData);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Keeps every log message written by the module.
/// </summary>
public class LogRecorder : ILoggerProvider, ILogger
{
    public static readonly List<string> Messages = new();

    public ILogger CreateLogger(string categoryName) => this;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        // The lock keeps concurrent loggers, such as tests running in parallel, from writing to
        // the shared list at the same time.
        lock (Messages) Messages.Add(formatter(state, exception));
    }

    public void Dispose()
    {
    }
}
