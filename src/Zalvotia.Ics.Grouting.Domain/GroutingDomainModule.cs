/*
 * An empty module class that configures no services itself.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Grouting;

public class GroutingDomainModule : AbpModule
{
}
