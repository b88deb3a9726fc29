/*
 * Provides create, read, update, delete and paged listing of FaceClientCopy entities keyed by Guid
 * by inheriting ABP's CrudAppService. The base class maps entities to FaceClientCopyDto and takes
 * separate create and update input DTOs, so this class only supplies the repository and the
 * permission policy names.
 */
using Zalvotia.Ics.Face.Clients.Dtos;
using System;
using System.Linq.Dynamic.Core;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Face.Clients
{
    public class FaceClientCopyAppService : CrudAppService<
            FaceClientCopy,
            FaceClientCopyDto,
            Guid,
            PagedAndSortedResultRequestDto,
            CreateFaceClientCopyDto,
            UpdateFaceClientCopyDto>,
        IFaceClientCopyAppService
    {
        private readonly IFaceClientCopyRepository _repository;
        /// <summary>
        /// Reading one item and reading the paged list share a single policy, while each write
        /// operation has its own, so read access can be granted without granting changes.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Face.FaceClientCopy";
        protected override string GetListPolicyName { get; set; } = "Face.FaceClientCopy";
        protected override string CreatePolicyName { get; set; } = "Face.FaceClientCopy.Create";
        protected override string UpdatePolicyName { get; set; } = "Face.FaceClientCopy.Update";
        protected override string DeletePolicyName { get; set; } = "Face.FaceClientCopy.Delete";
        public FaceClientCopyAppService(IFaceClientCopyRepository repository) :
                base(repository)
        {
            _repository = repository;
        }
    }
}
