/*
 * AutoMapper profile for the face module: it maps entities to read DTOs and event objects, and
 * maps create/update DTOs back onto entities.
 */
using AutoMapper;
using Zalvotia.Ics.Face.Authorizations;
using Zalvotia.Ics.Face.Authorizations.Dtos;
using Zalvotia.Ics.Face.Authorizations.Etos;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Clients.Dtos;
using Zalvotia.Ics.Face.Records;
using Zalvotia.Ics.Face.Records.Dtos;
using Zalvotia.Ics.Face.Records.Etos;

namespace Zalvotia.Ics.Face;

public class FaceApplicationAutoMapperProfile : Profile
{
    public FaceApplicationAutoMapperProfile()
    {
        // GroupName is ignored, so mapping leaves it unset and it does not count as an unmapped
        // member.
        CreateMap<FaceClient, FaceClientDto>()
            .ForMember(x => x.GroupName, ops => ops.Ignore());
        CreateMap<FaceClient, FaceClientEto>();
        // MemberList.Destination makes configuration checks require every FaceClient member to
        // have a source on the DTO, so adding an entity property with no matching DTO member fails
        // validation.
        CreateMap<CreateUpdateFaceClientDto, FaceClient>(MemberList.Destination);

        // DepartmentName and TypeName have no source on the entity, so they are ignored and come
        // out unset.
        CreateMap<FaceEmployeeAuthorization, FaceEmployeeAuthorizationDto>()
            .ForMember(x => x.DepartmentName, ops => ops.Ignore())
            .ForMember(x => x.TypeName, ops => ops.Ignore());
        CreateMap<FaceEmployeeAuthorization, FaceEmployeeAuthorizationEto>();
        CreateMap<CreateUpdateFaceEmployeeAuthorizationDto, FaceEmployeeAuthorization>(MemberList.Destination);

        // The three ignored members are not filled by this map and stay at their defaults after
        // mapping.
        CreateMap<FaceRecord, FaceRecordDto>()
            .ForMember(x => x.DepartmentName, ops => ops.Ignore())
            .ForMember(x => x.EmployeeTypeName, ops => ops.Ignore())
            .ForMember(x => x.IsEdu, ops => ops.Ignore());
        CreateMap<FaceRecord, FaceRecordEto>();

        CreateMap<FaceClientGroup, FaceClientGroupDto>();
        // ModuleCode is excluded from the destination check, so updating a group through this map
        // never overwrites it.
        CreateMap<CreateUpdateFaceClientGroupDto, FaceClientGroup>(MemberList.Destination)
            .ForMember(x => x.ModuleCode, ops => ops.Ignore());

        CreateMap<FaceClientCopy, FaceClientCopyDto>();
        CreateMap<CreateFaceClientCopyDto, FaceClientCopy>(MemberList.Destination);
        CreateMap<UpdateFaceClientCopyDto, FaceClientCopy>(MemberList.Destination);

        CreateMap<FaceAttendanceSetting, FaceAttendanceSettingDto>();
        CreateMap<CreateUpdateFaceAttendanceSettingDto, FaceAttendanceSetting>(MemberList.Destination);
    }
}
