using System;

namespace Zalvotia.Ics.Face.Enums;

public enum FaceDirection
{
    In,
    Out
}

/// <summary>
/// Which scans a record list keeps; the two versions of the record service name "employees only" differently.
/// </summary>
public enum FaceRecordStrangerType
{
    All,
    Employee,
    Not = Employee
}

public enum AttendanceMode
{
    Check,
    Card
}

[Flags]
public enum AttendanceDtoState
{
    NoWork = 0,
    Normal = 1,
    Leave = 2,
    LateFront = 4,
    LeaveFront = 8,
    AdvanceEarly = 16,
    LeaveEarly = 32
}
