/*
 * Manages face-client records on top of the ABP CRUD service, adding lookups by bind id and module
 * code. A client is tied to a module and bind id through its ModuleCode and BindId. BindAsync
 * releases the client found holding a pair before assigning the pair to another client, and
 * CreateOrUpdateAsync upserts by BindId. The list methods filter a repository queryable, load the
 * matching rows and pass them through an overridden mapper that fills each DTO's GroupName from
 * the client-group list. Module filtering also asks a module options factory for group ids whose
 * clients count as part of that module.
 */
using Zalvotia.Ics.Face.Clients.Dtos;
using Zalvotia.Ics.Face.Units;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Face.Clients
{
    public class FaceClientAppService : CrudAppService<FaceClient, FaceClientDto, Guid, PagedAndSortedResultRequestDto, CreateUpdateFaceClientDto, CreateUpdateFaceClientDto>, IFaceClientAppService
    {
        private readonly IFaceClientRepository _repository;
        private readonly IFaceClientGroupRepository _clientGroupRepository;

        /// <summary>
        /// Permission names the base CRUD create, update and delete methods check before running.
        /// </summary>
        protected override string CreatePolicyName { get; set; } = "Face.FaceClient.Create";
        protected override string UpdatePolicyName { get; set; } = "Face.FaceClient.Update";
        protected override string DeletePolicyName { get; set; } = "Face.FaceClient.Delete";

        public FaceClientAppService(IFaceClientRepository repository, IFaceClientGroupRepository clientGroupRepository) : base(repository)
        {
            _repository = repository;
            _clientGroupRepository = clientGroupRepository;
        }

        public virtual async Task<FaceClientDto> GetByBindIdAsync(Guid bindId)
        {
            var queryable =await _repository.GetQueryableAsync();
            // If several clients share the bind id, the first row the query returns is used.
            var entity = await _repository.AsyncExecuter.FirstOrDefaultAsync(queryable.Where(x => x.BindId == bindId));
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task<FaceClientDto> CreateOrUpdateAsync(CreateUpdateFaceClientDto input)
        {
            var queryable = await _repository.GetQueryableAsync();
            var entity = await _repository.AsyncExecuter.FirstOrDefaultAsync(queryable.Where(x => x.BindId == input.BindId));
            // No client with this BindId means a create; otherwise the found client is updated, so
            // the id comes from the stored entity and not from the input.
            if (entity == null) return await CreateAsync(input);
            return await UpdateAsync(entity.Id, input);
        }

        public virtual async Task<ListResultDto<FaceClientDto>> GetAllListAsync(string moduleCode)
        {
            var queryable = await _repository.GetQueryableAsync();
            // A null or empty moduleCode skips all filtering, so every client is returned.
            if (!string.IsNullOrEmpty(moduleCode))
            {
                // The factory is resolved only when a module filter is needed.
                var moduleOptions = LazyServiceProvider.GetRequiredService<IFaceModuleOptionsFactory>().Create(moduleCode);
                var groupIds = await moduleOptions.GetClientGroupIdListAsync();
                if (groupIds != null && groupIds.Count > 0)
                {
                    // With module "M" and group ids {A, B}, a client with ModuleCode "X" but
                    // GroupId A is included, as is any client whose ModuleCode is "M".
                    queryable = queryable.Where(x => x.ModuleCode == moduleCode || (x.GroupId != null && groupIds.Contains(x.GroupId.Value)));
                }
                else
                {
                    queryable = queryable.Where(x => x.ModuleCode == moduleCode);
                }
            }
            var entities = await _repository.AsyncExecuter.ToListAsync(queryable);
            return new ListResultDto<FaceClientDto>(await MapToGetListOutputDtosAsync(entities));
        }

        public virtual async Task<ListResultDto<FaceClientDto>> GetUnbindListAsync(Guid? bindId)
        {
            var queryable = await _repository.GetQueryableAsync();
            // A null or empty ModuleCode marks a client as free; with a bindId, the client already
            // holding that bind id is listed alongside the free ones.
            queryable = bindId == null
                 ? queryable.Where(x => x.ModuleCode == null || x.ModuleCode == "")
                  : queryable.Where(x => x.ModuleCode == null || x.ModuleCode == "" || x.BindId == bindId.Value);
            var entities = await _repository.AsyncExecuter.ToListAsync(queryable);
            return new ListResultDto<FaceClientDto>(await MapToGetListOutputDtosAsync(entities));
        }

        protected override async Task<List<FaceClientDto>> MapToGetListOutputDtosAsync(List<FaceClient> entities)
        {
            // All groups are loaded once per call and matched in memory; a DTO whose GroupId has
            // no matching group keeps GroupName unset.
            var groups = await _clientGroupRepository.GetListAsync();
            var result = await base.MapToGetListOutputDtosAsync(entities);
            if (result.Count > 0 && groups.Count > 0)
            {
                foreach (var dto in result)
                {
                    if (dto.GroupId != null)
                    {
                        var find = groups.FirstOrDefault(x => x.Id == dto.GroupId);
                        if (find != null)
                        {
                            dto.GroupName = find.Name;
                        }
                    }
                }
            }
            return result;
        }

        public virtual async Task BindAsync(Guid? faceClientId, string moduleCode, Guid bindId)
        {
            var queryable =await _repository.GetQueryableAsync();
            // The first client found holding this module and bind pair is released by clearing
            // ModuleCode and setting BindId to Guid.Empty, so GetUnbindListAsync lists it as free.
            var beforeEntity = await _repository.AsyncExecuter.FirstOrDefaultAsync(queryable.Where(x => x.ModuleCode == moduleCode && x.BindId == bindId));
            if (beforeEntity != null)
            {
                beforeEntity.ModuleCode = "";
                beforeEntity.BindId = Guid.Empty;
                await _repository.UpdateAsync(beforeEntity);
            }
            // A null faceClientId only unbinds. If it names the client just released, that client
            // now has an empty ModuleCode, fails the check below and is bound again.
            if (faceClientId != null)
            {
                var entity = await _repository.GetAsync(faceClientId.Value);
                if (entity.ModuleCode != moduleCode || entity.BindId != bindId)
                {
                    entity.ModuleCode = moduleCode;
                    entity.BindId = bindId;
                    await _repository.UpdateAsync(entity);
                }
            }
        }

        public virtual async Task<ListResultDto<FaceClientDto>> GetGroupListAsync(Guid groupId)
        {
            // Equality on the nullable GroupId means clients without a group never match.
            var entities = await _repository.GetListAsync(_ => _.GroupId == groupId);
            return new ListResultDto<FaceClientDto>(await MapToGetListOutputDtosAsync(entities));
        }
    }
}
