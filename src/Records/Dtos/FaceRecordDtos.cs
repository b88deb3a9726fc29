/*
 * Shapes for reading scan records and for the filters, counts and attendance reports built on
 * them. One filter set, IFaceRecordRequestDto, is implemented twice: a plain form for unpaged
 * lists and a paged, sorted form for GetListAsync. Code written against the interface accepts
 * either form.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;
using Zalvotia.Ics.Face.Enums;

namespace Zalvotia.Ics.Face.Records.Dtos;

public class FaceRecordDto : EntityDto<Guid>
{
    public Guid ClientId { get; set; }
    public string? ClientName { get; set; }
    public string DeviceNo { get; set; } = "";
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";
    /// <summary>
    /// FaceRecord has DepartmentId and EmployeeTypeId but no names and no IsEdu, so IsEdu,
    /// DepartmentName and EmployeeTypeName have no same-named source on the entity.
    /// </summary>
    public bool IsEdu { get; set; }
    public Guid? DepartmentId { get; set; }
    public string? DepartmentName { get; set; }
    public Guid? EmployeeTypeId { get; set; }
    public string? EmployeeTypeName { get; set; }
    public string? FaceImageUrl { get; set; }
    public DateTime RecordTime { get; set; }
    public FaceDirection Direction { get; set; }
}

public interface IFaceRecordRequestDto
{
    Guid? ClientId { get; }
    DateTime? StartTime { get; }
    DateTime? EndTime { get; }
    Guid? GroupId { get; }
    Guid? DepartmentId { get; }
    Guid? EmployeeTypeId { get; }
    string? EmployeeName { get; }
    /// <summary>
    /// When left unset, StrangerType is All, the enum's zero value.
    /// </summary>
    FaceRecordStrangerType StrangerType { get; }
    string? ModuleCode { get; }
}

public class FaceRecordRequestDto : IFaceRecordRequestDto
{
    public Guid? ClientId { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public Guid? GroupId { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? EmployeeTypeId { get; set; }
    public string? EmployeeName { get; set; }
    public FaceRecordStrangerType StrangerType { get; set; }
    public string? ModuleCode { get; set; }
}

public class FaceRecordPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto, IFaceRecordRequestDto
{
    public Guid? ClientId { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public Guid? GroupId { get; set; }
    public Guid? DepartmentId { get; set; }
    public Guid? EmployeeTypeId { get; set; }
    public string? EmployeeName { get; set; }
    public FaceRecordStrangerType StrangerType { get; set; }
    public string? ModuleCode { get; set; }
}

public class FacePersonNumberDto
{
    public int All { get; set; }
    public int In { get; set; }
    public int Out { get; set; }
    public int Current { get; set; }
}

public class AttendanceRequestDto
{
    public Guid? DepartmentId { get; set; }
    /// <summary>
    /// These bounds are required values, unlike the nullable bounds of the record filters.
    /// </summary>
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}

public class AttendanceDto
{
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";
    public string DepartmentName { get; set; } = "";
    /// <summary>
    /// Holds one state per day. AttendanceDtoState is a flags enum, so a day can combine states:
    /// LateFront | LeaveEarly is 4 + 32 = 36, and NoWork is 0.
    /// </summary>
    public List<AttendanceDtoState> Days { get; set; } = new();
}
