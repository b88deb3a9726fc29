// The start: boots the Face module in ABP's application host on the SQLite file named in appsettings.json,
// creates a device group and a device through the application services, and prints the device list.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Modularity;
using Zalvotia.Ics.Face;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Clients.Dtos;
using Zalvotia.Ics.Face.EntityFrameworkCore;

using var application = await AbpApplicationFactory.CreateAsync<FaceExampleModule>(options => options.Configuration.BasePath = AppContext.BaseDirectory);
await application.InitializeAsync();
using (var scope = application.ServiceProvider.CreateScope())
{
    var groupAppService = scope.ServiceProvider.GetRequiredService<IFaceClientGroupAppService>();
    var clientAppService = scope.ServiceProvider.GetRequiredService<IFaceClientAppService>();
    var group = await groupAppService.CreateAsync(new CreateUpdateFaceClientGroupDto { Name = "Main gate" });
    var created = await clientAppService.CreateAsync(new CreateUpdateFaceClientDto { Name = "Gate camera", DeviceNo = $"SN-{DateTime.Now:yyyyMMddHHmmssfff}", GroupId = group.Id });
    Console.WriteLine($"Created device {created.DeviceNo} in group {group.Name}. Devices:");
    foreach (var client in (await clientAppService.GetListAsync(new PagedAndSortedResultRequestDto { Sorting = "DeviceNo DESC" })).Items)
        Console.WriteLine($"  {client.DeviceNo}  {client.Name}  group: {client.GroupName}");
}
await application.ShutdownAsync();

[DependsOn(typeof(FaceApplicationModule), typeof(FaceEntityFrameworkCoreModule))]
public class FaceExampleModule : AbpModule;
