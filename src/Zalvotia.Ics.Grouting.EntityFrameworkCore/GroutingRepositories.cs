/*
 * EF Core repositories for records, holes and clients, each adding one query to the generic base;
 * AddApplication registers them by their Repository suffix.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.Grouting.Clients;
using Zalvotia.Ics.Grouting.Records;

namespace Zalvotia.Ics.Grouting.EntityFrameworkCore;

public class GroutingRecordRepository(GroutingDbContext dbContext)
    : EfCoreRepository<GroutingDbContext, GroutingRecord, Guid>(dbContext), IGroutingRecordRepository
{
    /// <summary>
    /// Gives null when no record matches; if several match, whichever the database returns first.
    /// </summary>
    public Task<GroutingRecord> GetAsync(string deviceNo, string bridgeNo)
        => DbSet.FirstOrDefaultAsync(x => x.DeviceNo == deviceNo && x.BridgeNo == bridgeNo);
}

public class GroutingDetailRepository(GroutingDbContext dbContext)
    : EfCoreRepository<GroutingDbContext, GroutingDetail, Guid>(dbContext), IGroutingDetailRepository
{
    /// <summary>
    /// An empty list when the record has no holes.
    /// </summary>
    public Task<List<GroutingDetail>> GetAllListAsync(Guid recordId) => DbSet.Where(x => x.RecordId == recordId).ToListAsync();
}

public class GroutingClientRepository(GroutingDbContext dbContext)
    : EfCoreRepository<GroutingDbContext, GroutingClient, Guid>(dbContext), IGroutingClientRepository
{
    /// <summary>
    /// Null when no client has that device number.
    /// </summary>
    public Task<GroutingClient> GetAsync(string deviceNo) => DbSet.FirstOrDefaultAsync(x => x.DeviceNo == deviceNo);
}
