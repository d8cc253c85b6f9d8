/*
 * Maps records, holes and clients by EF Core convention alone, so each Guid Id is the key and EF
 * generates it on insert.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Modularity;
using Zalvotia.Ics.Grouting.Clients;
using Zalvotia.Ics.Grouting.Records;

namespace Zalvotia.Ics.Grouting.EntityFrameworkCore;

public class GroutingDbContext(DbContextOptions<GroutingDbContext> options) : DbContext(options)
{
    public DbSet<GroutingRecord> GroutingRecords { get; set; }
    public DbSet<GroutingDetail> GroutingDetails { get; set; }
    public DbSet<GroutingClient> GroutingClients { get; set; }
}

[DependsOn(typeof(GroutingDomainModule))]
public class GroutingEntityFrameworkCoreModule : AbpModule
{
}
