/*
 * Event payload for a scan, carrying only the record id, tenant, device, employee and time.
 */
using System;

namespace Zalvotia.Ics.Face.Records.Etos;

public class FaceRecordEto
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public Guid ClientId { get; set; }
    public Guid EmployeeId { get; set; }
    public DateTime RecordTime { get; set; }
}
