// Stand-in: the ICS MessageNumber module is not in this repository.
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.MessageNumber;

/// <summary>
/// Registers nothing and depends on no other module.
/// </summary>
public class MessageNumberDomainSharedModule : AbpModule
{
}
