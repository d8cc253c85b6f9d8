/*
 * Base class for this module's application services: points localization at GroutingResource and
 * object mapping at this module's AutoMapper context.
 */
using Zalvotia.Ics.Grouting.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Grouting;

/* Inherit your application services from this class.
 */
public abstract class GroutingAppService : ApplicationService
{
    protected GroutingAppService()
    {
        LocalizationResource = typeof(GroutingResource);
        ObjectMapperContext = typeof(GroutingApplicationModule);
    }
}
