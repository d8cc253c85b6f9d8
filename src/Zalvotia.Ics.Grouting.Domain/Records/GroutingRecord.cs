/*
 * A record header keyed by Guid, with device, bridge, units, record and server times and combined
 * alarm flags. The repository adds a lookup by device and bridge numbers, which gives null when no
 * record has that pair.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.Grouting.Enums;

namespace Zalvotia.Ics.Grouting.Records;

public class GroutingRecord : Entity<Guid>
{
    public Guid? TenantId { get; set; }
    public Guid? ClientId { get; set; }
    public string DeviceNo { get; set; }
    public string BridgeNo { get; set; }
    public string ContractingUnit { get; set; }
    public string SupervisionUnit { get; set; }
    public string Project { get; set; }
    public string Engineering { get; set; }
    public DateTime RecordTime { get; set; }
    public DateTime ServerTime { get; set; }
    public GroutingAlarmState AlarmState { get; set; }
}

public interface IGroutingRecordRepository : IRepository<GroutingRecord, Guid>
{
    Task<GroutingRecord> GetAsync(string deviceNo, string bridgeNo);
}
