/*
 * One hole's reading under a record, with the alarm flags it raised. The create form adds device
 * and bridge numbers, which identify the record for hole-by-hole uploads, and the update form adds
 * nothing.
 */
using Volo.Abp.Application.Dtos;
using Zalvotia.Ics.Grouting.Enums;

namespace Zalvotia.Ics.Grouting.Records.Dtos;

public class GroutingDetailDto : EntityDto<Guid>
{
    public Guid RecordId { get; set; }
    public string HoleLocation { get; set; }
    public DateTime BeginTime { get; set; }
    public double WaterBinderRatio { get; set; }
    public int LoadHoldingTime { get; set; }
    public double Pressure { get; set; }
    public GroutingAlarmState AlarmState { get; set; }
}

public class CreateGroutingDetailDto : GroutingDetailDto
{
    public string DeviceNo { get; set; }
    public string BridgeNo { get; set; }
}

public class UpdateGroutingDetailDto : CreateGroutingDetailDto
{
}
