/*
 * Abstract base for the module's application services that points inherited localization at
 * FaceResource and object mapping at this module's maps.
 */
using Zalvotia.Ics.Face.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Face;

public abstract class FaceAppService : ApplicationService
{
    protected FaceAppService()
    {
        LocalizationResource = typeof(FaceResource);
        ObjectMapperContext = typeof(FaceApplicationModule);
    }
}
