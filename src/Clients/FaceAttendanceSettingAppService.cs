/*
 * Serves CRUD operations for face attendance settings through ABP's CrudAppService, and adds an
 * unpaged fetch of every setting and a bulk delete that both load the full list from the
 * repository.
 */
using Zalvotia.Ics.Face.Clients.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using Volo.Abp.Application.Dtos;
using System;
using System.Threading.Tasks;

namespace Zalvotia.Ics.Face.Clients
{
    public class FaceAttendanceSettingAppService : CrudAppService<
    FaceAttendanceSetting,
    FaceAttendanceSettingDto,
    Guid,
    PagedAndSortedResultRequestDto,
    CreateUpdateFaceAttendanceSettingDto,
    CreateUpdateFaceAttendanceSettingDto>, IFaceAttendanceSettingAppService
    {
        /// <summary>
        /// Kept as the typed repository, alongside the one handed to the base class, so the added
        /// methods can call it.
        /// </summary>
        private readonly IFaceAttendanceSettingRepository _repository;
        public FaceAttendanceSettingAppService(IFaceAttendanceSettingRepository repository) : base(repository)
        {
            _repository = repository;
        }

        public virtual async Task<ListResultDto<FaceAttendanceSettingDto>> GetAllListAsync()
        {
            var items = await _repository.GetListAsync();
            return new ListResultDto<FaceAttendanceSettingDto>(
                await MapToGetListOutputDtosAsync(items));
            
        }
        public async Task DeleteAllAsync()
        {
            var items = await _repository.GetListAsync();
            // Issues one delete per loaded setting; an empty list deletes nothing.
            foreach (var item in items)
            {
                await _repository.DeleteAsync(item);
            }
            
        }
    

        
    }
}
