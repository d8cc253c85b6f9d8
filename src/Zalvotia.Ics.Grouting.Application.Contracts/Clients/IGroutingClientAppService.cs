/*
 * Marker interface for the client service, declaring no members.
 */
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Grouting.Clients;

public interface IGroutingClientAppService : IApplicationService
{
}
