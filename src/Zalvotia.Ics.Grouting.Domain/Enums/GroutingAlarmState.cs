/*
 * Flags combine, so ratio, holding time and pressure together give 7.
 */
namespace Zalvotia.Ics.Grouting.Enums;

[Flags]
public enum GroutingAlarmState
{
    Normal = 0,
    WaterBinderRatio = 1,
    LoadHoldingTime = 2,
    Pressure = 4
}
