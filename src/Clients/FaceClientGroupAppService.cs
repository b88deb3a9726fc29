/*
 * Provides CRUD and paged listing of FaceClientGroup entities through ABP's CrudAppService, with
 * one DTO serving as both create and update input. It also adds an unpaged call that returns every
 * group, and both list paths map entities to FaceClientGroupDto through the same base mapping.
 */
using Zalvotia.Ics.Face.Clients.Dtos;
using System;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Face.Clients
{
    public class FaceClientGroupAppService : CrudAppService<
            FaceClientGroup,
            FaceClientGroupDto,
            Guid,
            PagedAndSortedResultRequestDto,
            CreateUpdateFaceClientGroupDto>,
        IFaceClientGroupAppService
    {
        private readonly IFaceClientGroupRepository _repository;
        /// <summary>
        /// Only the write operations get policy names here, so Get and GetList keep whatever values
        /// the base class defines.
        /// </summary>
        protected override string CreatePolicyName { get; set; } = "Face.FaceClientGroup.Create";
        protected override string UpdatePolicyName { get; set; } = "Face.FaceClientGroup.Update";
        protected override string DeletePolicyName { get; set; } = "Face.FaceClientGroup.Delete";
        public FaceClientGroupAppService(IFaceClientGroupRepository repository) :
                base(repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Loads all groups in one query, with no paging or sorting and no policy check in this
        /// method, so an empty repository yields an empty list.
        /// </summary>
        public virtual async Task<ListResultDto<FaceClientGroupDto>> GetAllListAsync()
        {
            var faceClientGroups = await _repository.GetListAsync();
            return new ListResultDto<FaceClientGroupDto>(
                await MapToGetListOutputDtosAsync(faceClientGroups)
                );
        }
    }

}
