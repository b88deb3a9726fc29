using System;

namespace Zalvotia.Ics.Face.Clients;

/// <summary>
/// A device's state as it is broadcast to other services.
/// </summary>
public class FaceClientEto
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public string Name { get; set; } = "";
    public string DeviceNo { get; set; } = "";
    public string? ModuleCode { get; set; }
    public Guid BindId { get; set; }
    public Guid? GroupId { get; set; }
}
