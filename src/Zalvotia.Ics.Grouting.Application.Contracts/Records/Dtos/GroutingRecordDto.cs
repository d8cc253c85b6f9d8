/*
 * A record's header as returned by the API: device, bridge, client name, units, times and combined
 * alarm flags. The create form adds a tenant and the holes uploaded with it. The list request adds
 * optional bridge, client, time-window and alarm-only filters to paging.
 */
using Volo.Abp.Application.Dtos;
using Zalvotia.Ics.Grouting.Enums;

namespace Zalvotia.Ics.Grouting.Records.Dtos;

public class GroutingRecordDto : EntityDto<Guid>
{
    public Guid? ClientId { get; set; }
    public string ClientName { get; set; }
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

public class CreateUpdateGroutingRecordDto : GroutingRecordDto
{
    public Guid? TenantId { get; set; }
    public List<CreateGroutingDetailDto> Details { get; set; }
}

public class GroutingRecordPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
{
    public string BridgeNo { get; set; }
    public Guid? ClientId { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool OnlyAlarm { get; set; }
}
