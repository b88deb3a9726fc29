using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Zalvotia.Ics.Face.Clients;
using Zalvotia.Ics.Face.Units;

namespace Zalvotia.Ics.Face.Web.Units;

/// <summary>
/// What the Face module knows of another module, by its module code.
/// </summary>
public class FaceModuleOptions(string moduleCode, IFaceClientGroupRepository clientGroupRepository)
{
    public string ModuleCode { get; } = moduleCode;

    /// <summary>
    /// The ids of the client groups that belong to this module.
    /// </summary>
    public async Task<List<Guid>> GetClientGroupIdListAsync() =>
        (await clientGroupRepository.GetListAsync(x => x.ModuleCode == ModuleCode)).Select(x => x.Id).ToList();
}

public class FaceModuleOptionsFactory(IFaceClientGroupRepository clientGroupRepository) : IFaceModuleOptionsFactory, ITransientDependency
{
    public FaceModuleOptions Create(string moduleCode) => new(moduleCode, clientGroupRepository);
}
