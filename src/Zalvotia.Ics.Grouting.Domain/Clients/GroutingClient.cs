/*
 * A device client with its name and the ratio, holding-time and pressure bounds its holes are
 * checked against. The repository adds a lookup by device number, which gives null when none
 * matches.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Grouting.Clients;

public class GroutingClient : Entity<Guid>
{
    public Guid? TenantId { get; set; }
    public string DeviceNo { get; set; }
    public string Name { get; set; }
    public double MinWaterBinderRatio { get; set; }
    public double MaxWaterBinderRatio { get; set; }
    public int MinLoadHoldingTime { get; set; }
    public double MinPressure { get; set; }
    public double MaxPressure { get; set; }
}

public interface IGroutingClientRepository : IRepository<GroutingClient, Guid>
{
    Task<GroutingClient> GetAsync(string deviceNo);
}
