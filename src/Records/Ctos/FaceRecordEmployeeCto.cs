using System;

namespace Zalvotia.Ics.Face.Records.Ctos;

/// <summary>
/// Cache item: an employee's last created scan record.
/// </summary>
public class FaceRecordEmployeeCto
{
    public Guid LastRecordId { get; set; }
}
