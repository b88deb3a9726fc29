/*
 * Contract for building per-module options from a module code; FaceModuleOptionsFactory implements
 * it.
 */
using Zalvotia.Ics.Face.Web.Units;

namespace Zalvotia.Ics.Face.Units;

public interface IFaceModuleOptionsFactory
{
    FaceModuleOptions Create(string moduleCode);
}
