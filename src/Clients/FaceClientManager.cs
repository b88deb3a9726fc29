/*
 * Moves a business binding, identified by a module code and bind id, onto a face client record
 * through the injected repository. The record currently found with that pair is released first,
 * and then the pair is written onto the requested record, if one is given.
 */
namespace Zalvotia.Ics.Face.Clients
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Volo.Abp.DependencyInjection;

    /// <summary>
    /// 硬件清理服务
    /// </summary>
    public class FaceClientManager : IFaceClientManager, IScopedDependency
    {

        /// <summary>
        /// Supplies the query that finds the current holder of a binding, as well as the get and
        /// update calls.
        /// </summary>
        private readonly IFaceClientRepository _repository;

        /// <summary>
        /// 构建实例
        /// </summary>
        /// <param name="repository"></param>
        public FaceClientManager(IFaceClientRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// 绑定业务
        /// </summary>
        /// <param name="faceClientId">摄像头Ids</param>
        /// <param name="moduleCode">模块代码</param>
        /// <param name="bindId">绑定Id</param>
        public async Task BindAsync(Guid? faceClientId, string moduleCode, Guid bindId)
        {
            //先删后增
            var clear = await _repository.AsyncExecuter.FirstOrDefaultAsync(_repository.Where(x => x.ModuleCode == moduleCode && x.BindId == bindId));
            // Releasing the earlier holder keeps the pair from sitting on two records at once.
            if (clear != null)
            {
                clear.ModuleCode = "";
                clear.BindId = Guid.Empty;
                await _repository.UpdateAsync(clear);
            }

            // A null faceClientId only removes the binding.
            if (faceClientId.HasValue)
            {
                var faceClient = await _repository.GetAsync(faceClientId.Value);
                // Writes only when the record's pair differs from the one requested.
                if (faceClient.ModuleCode != moduleCode || faceClient.BindId != bindId)
                {
                    faceClient.ModuleCode = moduleCode;
                    faceClient.BindId = bindId;
                    await _repository.UpdateAsync(faceClient);
                }

            }

        }

    }
}
