/*
 * Serves reads of grouting details and files incoming detail readings under records.
 * GetAllListAsync returns one record's details by start time. UpdateOrCreateAsync resolves the
 * client by device number and switches to that client's tenant. It then finds or creates the
 * record for the device and bridge number. It inserts the detail only if none exists for that hole
 * location, folding the detail's alarm state into the record and moving the record time back to
 * the earliest begin time.
 */
using Zalvotia.Ics.Grouting.Clients;
using Zalvotia.Ics.Grouting.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Grouting.Records;

public class GroutingDetailAppService :
    ReadOnlyAppService<GroutingDetail, GroutingDetailDto, Guid, PagedAndSortedResultRequestDto>,
    IGroutingDetailAppService

{
    /// <summary>
    /// Single-item and list reads both require the Grouting.GroutingRecord permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Grouting.GroutingRecord";
    protected override string GetListPolicyName { get; set; } = "Grouting.GroutingRecord";

    private readonly IGroutingDetailRepository _repository;
    private readonly IGroutingRecordRepository _recordRepository;
    private readonly IGroutingClientRepository _clientRepository;

    public GroutingDetailAppService(IGroutingDetailRepository repository, IGroutingRecordRepository recordRepository, IGroutingClientRepository clientRepository)
        :base(repository)
    {
        _repository = repository;
        _recordRepository = recordRepository;
        _clientRepository = clientRepository;
    }
    /// <summary>
    /// Requires an authenticated user but checks no permission policy.
    /// </summary>
    [Authorize]
    public async Task<List<GroutingDetailDto>> GetAllListAsync(Guid recordId)
    {
        var query = (await _repository.GetQueryableAsync())
          .Where(x => x.RecordId == recordId)
          .OrderBy(_ => _.BeginTime);

        var entities = await _repository.AsyncExecuter.ToListAsync(query);

        return await MapToGetListOutputDtosAsync(entities);
    }

    public async Task UpdateOrCreateAsync(CreateGroutingDetailDto input)
    {
        var client = await _clientRepository.GetAsync(input.DeviceNo);
        // A null client means the device number is unknown, so the reading is logged and dropped
        // without an error.
        if (client == null)
        {
            Logger.LogInformation("设备号不存在：{0}", input.DeviceNo);
            return;
        }

        // Record and detail queries and inserts run under the client's tenant, not the caller's.
        using (CurrentTenant.Change(client.TenantId))
        {
            var record = await _recordRepository.GetAsync(input.DeviceNo, input.BridgeNo);
            if (record == null)
            {
                var createRecord = new CreateUpdateGroutingRecordDto
                {
                    DeviceNo = input.DeviceNo,
                    BridgeNo = input.BridgeNo,
                    ClientId = client.Id,
                    RecordTime = input.BeginTime,
                };

                record = ObjectMapper.Map<CreateUpdateGroutingRecordDto, GroutingRecord>(createRecord);
                record.ServerTime = DateTime.Now;

                // The record is saved at once, before its Id is used for the details query and the
                // detail's RecordId.
                record = await _recordRepository.InsertAsync(record, autoSave: true);
            }
            var details = await _repository.GetAllListAsync(record.Id);
            if (details == null)
            {
                details = new List<GroutingDetail>();
            }

            // Hole location is the match key. A reading for a hole that already has a detail is
            // ignored, so existing details are never updated here.
            var model = details.FirstOrDefault(x => x.HoleLocation == input.HoleLocation);
            if (model == null)
            {
                model = ObjectMapper.Map<CreateGroutingDetailDto, GroutingDetail>(input);
                model.RecordId = record.Id;
                // The computed alarm state is stored on the detail, then OR-ed into the record's,
                // so any state already set on the record stays set.
                record.AlarmState |= model.AlarmState = GroutingRecordAppService.GetAlarmState(model, client);
                model = await _repository.InsertAsync(model, autoSave: true);

                details.Add(model);

                // Keeps RecordTime at the earliest begin time. For example, a record created at
                // 10:05 that later gets a 10:00 detail moves back to 10:00.
                if (record.RecordTime > input.BeginTime)
                {
                    record.RecordTime = input.BeginTime;
                }
                // Reached only when a detail was added; persists the record's alarm and time
                // changes.
                await _recordRepository.UpdateAsync(record, autoSave: true);
            }

        }
    }
}
