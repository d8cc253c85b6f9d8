/*
 * Builds the application over an in-memory SQLite database before each test, with the test class
 * acting as permission checker and record-event handler. Setup adds client D1 (ratio 0.3–0.5,
 * holding time at least 180, pressure 0.5–0.7). It then uploads B12 today at 12:00 with five
 * holes, a bare B56 1000 hours back and a bare B34 today at 11:00.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Authorization;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;
using Xunit;
using Zalvotia.Ics.Grouting.Clients;
using Zalvotia.Ics.Grouting.EntityFrameworkCore;
using Zalvotia.Ics.Grouting.Records.Dtos;
using Zalvotia.Ics.Grouting.Records.Etos;

namespace Zalvotia.Ics.Grouting.Records;

public class GroutingTests : IAsyncLifetime, IDistributedEventHandler<GroutingRecordEto>, IAbpAuthorizationService
{
    private readonly List<Guid> _published = [];
    private readonly List<string> _granted = ["Grouting.GroutingRecord", "Grouting.GroutingRecord.ViewAlarm"];
    private IServiceProvider _services;
    private GroutingRecordDto _alarmed;

    private GroutingRecordAppService Records => _services.GetRequiredService<GroutingRecordAppService>();

    private GroutingDetailAppService Details => _services.GetRequiredService<GroutingDetailAppService>();

    public async Task InitializeAsync()
    {
        // These are added after AddApplication, so resolving one service picks them over the
        // module's permission checker; the root provider also reuses one context.
        _services = new ServiceCollection().AddDbContext<GroutingDbContext>(x => x.UseSqlite("Data Source=:memory:"))
            .AddApplication<GroutingHttpApiHostModule>().AddSingleton<IDistributedEventHandler<GroutingRecordEto>>(this)
            .AddSingleton<IAbpAuthorizationService>(this).BuildServiceProvider();
        var database = _services.GetRequiredService<GroutingDbContext>().Database;
        // An in-memory SQLite database lives only while its connection is open, so the connection
        // stays open.
        database.OpenConnection();
        database.EnsureCreated();
        await _services.GetRequiredService<GroutingClientAppService>().CreateAsync(new() { DeviceNo = "D1", Name = "Pump", MinWaterBinderRatio = 0.3, MaxWaterBinderRatio = 0.5, MinLoadHoldingTime = 180, MinPressure = 0.5, MaxPressure = 0.7 });
        // Against D1's limits H1 is normal, H2 and H3 break the ratio (1), H4 the holding time (2)
        // and H5 the pressure (4), so the record flags are 7.
        _alarmed = await UploadAsync("B12", 12, Hole("H1"), Hole("H2", 0.2), Hole("H3", 0.6), Hole("H4", 0.4, 100), Hole("H5", 0.4, 200, 0.9));
        // 1000 hours is over 41 days, so B56 falls outside today and this month.
        await UploadAsync("B56", -1000);
        await UploadAsync("B34", 11);
    }

    public Task DisposeAsync() => Task.CompletedTask;

    Task IDistributedEventHandler<GroutingRecordEto>.HandleEventAsync(GroutingRecordEto eventData) => Task.Run(() => _published.Add(eventData.Id));

    public Task<bool> IsGrantedAsync(string name) => Task.FromResult(_granted.Contains(name));

    private static CreateGroutingDetailDto Hole(string hole, double ratio = 0.4, int time = 200, double pressure = 0.6, int hour = 12)
        => new() { DeviceNo = "D1", BridgeNo = "B78", HoleLocation = hole, WaterBinderRatio = ratio, LoadHoldingTime = time, Pressure = pressure, BeginTime = DateTime.Today.AddHours(hour) };

    private Task<GroutingRecordDto> UploadAsync(string bridgeNo, int hour, params CreateGroutingDetailDto[] holes)
        => Records.CreateAsync(new() { DeviceNo = "D1", BridgeNo = bridgeNo, RecordTime = DateTime.Today.AddHours(hour), Details = [.. holes] });

    private async Task<string> ListAsync(GroutingRecordPagedAndSortedResultRequestDto input)
        => string.Join(" ", (await Records.GetListAsync(input)).Items.Select(x => x.BridgeNo));

    [Fact]
    public async Task Uploads_flag_breached_limits_store_a_hole_once_and_move_the_record_time_back()
    {
        await UploadAsync("B12", 12, Hole("H1", 0.1), Hole("H6"));
        var states = (await Details.GetAllListAsync(_alarmed.Id)).OrderBy(x => x.HoleLocation).Select(x => (int)x.AlarmState);
        // H1 re-sent at ratio 0.1 keeps its stored flag 0 and H6 is added, giving per-hole flags 0
        // 1 1 2 4 0.
        Assert.Equal((7, "0 1 1 2 4 0", _alarmed.Id), ((int)_alarmed.AlarmState, string.Join(" ", states), _published[0]));
        await Assert.ThrowsAsync<UserFriendlyException>(() => Records.CreateAsync(new() { DeviceNo = "X9" }));
        // H2 at 10:00 with a low ratio follows H1 at 12:00; H1 again at 08:00 is a repeat and is
        // ignored, so the record time ends at 10:00 with flags 1.
        await Details.UpdateOrCreateAsync(Hole("H1"));
        await Details.UpdateOrCreateAsync(Hole("H2", 0.2, hour: 10));
        await Details.UpdateOrCreateAsync(Hole("H1", hour: 8));
        await Details.UpdateOrCreateAsync(new() { DeviceNo = "X9" });
        var record = (await Records.GetListAsync(new() { BridgeNo = "B78" })).Items.Single();
        var holes = (await Details.GetAllListAsync(record.Id)).Select(x => x.HoleLocation);
        Assert.Equal((10, "H2 H1", 1), (record.RecordTime.Hour, string.Join(" ", holes), (int)record.AlarmState));
    }

    [Fact]
    public async Task List_filters_sorts_counts_and_hides_alarms_without_the_permission()
    {
        var count = await Records.GetCountAsync();
        var today = (await Records.GetReportListAsync())[^1];
        // Today and this month hold B12 and B34; only B12 alarms, so today reports one qualified
        // and one unqualified record.
        Assert.Equal((2, 2, 3, 1, 1, 1, 2), (count.Today, count.Month, count.All, count.Alarm, today.QualifiedCount, today.UnQualifiedCount, today.Count));
        Assert.Equal("B12 B34 B56", await ListAsync(new()));
        Assert.Equal("B12", await ListAsync(new() { BridgeNo = "12" }));
        // The end bound is inclusive: B34 at 11:00 stays and B12 at 12:00 does not.
        Assert.Equal("B34", await ListAsync(new() { StartTime = DateTime.Today, EndTime = DateTime.Today.AddHours(11) }));
        Assert.Equal("", await ListAsync(new() { ClientId = Guid.Empty }));
        Assert.Equal("Pump", (await Records.GetAlertListAsync(new())).Items.Single().ClientName);
        _granted.RemoveAt(1);
        Assert.Equal("B34 B56", await ListAsync(new()));
        _granted.Clear();
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => ListAsync(new()));
    }

    [Fact]
    public async Task Changed_limits_are_rechecked_and_a_record_is_retransmitted()
    {
        var clientId = _alarmed.ClientId.Value;
        // The DTO's Id stays at its default, but the mapper skips the entity's protected Id; every
        // limit except holding time becomes zero.
        await _services.GetRequiredService<GroutingClientAppService>().UpdateAsync(clientId, new() { DeviceNo = "D1", MinLoadHoldingTime = 180 });
        Assert.Equal("报警状态检查成功", await Records.CheckAlarmStateAsync(clientId));
        // Only H4's short holding time still alarms, so the zeroed bounds raise nothing.
        Assert.Equal(2, (int)(await Records.GetAsync(_alarmed.Id)).AlarmState);
        await Records.RetransmissionAsync(_alarmed.Id);
        Assert.Equal(_alarmed.Id, _published[^1]);
    }
}
