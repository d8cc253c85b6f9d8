/*
 * The record event carries id, device, bridge and alarm flags; the hole event carries nothing.
 */
using Zalvotia.Ics.Grouting.Enums;

namespace Zalvotia.Ics.Grouting.Records.Etos;

public class GroutingRecordEto
{
    public Guid Id { get; set; }
    public string DeviceNo { get; set; }
    public string BridgeNo { get; set; }
    public GroutingAlarmState AlarmState { get; set; }
}

public class GroutingDetailEto
{
}
