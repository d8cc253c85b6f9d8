/*
 * Carries a client's device number, name and ratio, holding-time and pressure bounds; the
 * create/update form adds nothing, so input and output share one shape.
 */
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Grouting.Clients.Dtos;

public class GroutingClientDto : EntityDto<Guid>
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

public class CreateUpdateGroutingClientDto : GroutingClientDto
{
}
