/*
 * Event payload naming an authorization's tenant, employee, device, status and soft-deleted state,
 * without the copied employee details.
 */
using System;

namespace Zalvotia.Ics.Face.Authorizations.Etos;

public class FaceEmployeeAuthorizationEto
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public Guid EmployeeId { get; set; }
    public Guid ClientId { get; set; }
    public int Status { get; set; }
    public bool IsDeleted { get; set; }
}
