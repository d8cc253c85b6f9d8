/*
 * Client create, read, paged list and update, all inherited from the CRUD base, with one DTO for
 * both writes.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.Grouting.Clients.Dtos;

namespace Zalvotia.Ics.Grouting.Clients;

public class GroutingClientAppService(IGroutingClientRepository repository) : CrudAppService<
        GroutingClient,
        GroutingClientDto,
        Guid,
        PagedAndSortedResultRequestDto,
        CreateUpdateGroutingClientDto,
        CreateUpdateGroutingClientDto>(repository), IGroutingClientAppService;
