/*
 * Marker interfaces for the record and hole services, declaring no members.
 */
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Grouting.Records;

public interface IGroutingRecordAppService : IApplicationService
{
}

public interface IGroutingDetailAppService : IApplicationService
{
}
