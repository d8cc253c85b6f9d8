/*
 * One hole's reading, linked to its record only by RecordId with no navigation property; the
 * repository adds fetching every hole of one record.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.Grouting.Enums;

namespace Zalvotia.Ics.Grouting.Records;

public class GroutingDetail : Entity<Guid>
{
    public Guid RecordId { get; set; }
    public string HoleLocation { get; set; }
    public DateTime BeginTime { get; set; }
    public double WaterBinderRatio { get; set; }
    public int LoadHoldingTime { get; set; }
    public double Pressure { get; set; }
    public GroutingAlarmState AlarmState { get; set; }
}

public interface IGroutingDetailRepository : IRepository<GroutingDetail, Guid>
{
    Task<List<GroutingDetail>> GetAllListAsync(Guid recordId);
}
