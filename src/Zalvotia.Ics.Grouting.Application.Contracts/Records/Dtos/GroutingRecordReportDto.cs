/*
 * Per-day qualified and unqualified counts with their total, and record counts for today, this
 * month, overall and in alarm.
 */
namespace Zalvotia.Ics.Grouting.Records.Dtos;

public class GroutingRecordReportDto
{
    public DateTime Day { get; set; }
    public int QualifiedCount { get; set; }
    public int UnQualifiedCount { get; set; }
    public int Count { get; set; }
}

public class GroutingRecordCountDto
{
    public int Today { get; set; }
    public int Month { get; set; }
    public int All { get; set; }
    public int Alarm { get; set; }
}
