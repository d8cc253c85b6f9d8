/*
 * Serves grouting records over ABP's CRUD service, with filtered and permission-gated listing,
 * upload handling, alarm evaluation and dashboard counts. On upload, CreateAsync resolves the
 * device's client and switches to that client's tenant. It merges incoming hole details into any
 * existing record for the same device and bridge, scores each new detail with GetAlarmState, and
 * folds detail alarms into the record. It then saves and publishes a distributed event.
 * CheckAlarmStateAsync reuses GetAlarmState to rescore stored data after a client's thresholds
 * change, and RetransmissionAsync republishes an existing record's event.
 */
using Zalvotia.Ics.Grouting.Clients;
using Zalvotia.Ics.Grouting.Enums;
using Zalvotia.Ics.Grouting.Localization;
using Zalvotia.Ics.Grouting.Records.Dtos;
using Zalvotia.Ics.Grouting.Records.Etos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Grouting.Records
{
    public class GroutingRecordAppService : CrudAppService<
            GroutingRecord,
            GroutingRecordDto,
            Guid,
            GroutingRecordPagedAndSortedResultRequestDto,
            CreateUpdateGroutingRecordDto,
            CreateUpdateGroutingRecordDto>, IGroutingRecordAppService
    {
        /// <summary>
        /// The single record policy gates both single reads and list reads.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Grouting.GroutingRecord";
        protected override string GetListPolicyName { get; set; } = "Grouting.GroutingRecord";
        private readonly IDistributedEventBus _distributedEventBus;
        private readonly IGroutingRecordRepository _repository;
        private readonly IGroutingDetailRepository _detailRepository;
        private readonly IGroutingClientRepository _clientRepository;

        public GroutingRecordAppService(
            IDistributedEventBus distributedEventBus,
            IGroutingRecordRepository repository,
            IGroutingDetailRepository detailRepository,
            IGroutingClientRepository clientRepository
            ) : base(repository)
        {
            _distributedEventBus = distributedEventBus;
            _repository = repository;
            _detailRepository = detailRepository;
            _clientRepository = clientRepository;
            // Makes the base service's L[...] lookups resolve against the grouting resource, as in
            // CheckAlarmStateAsync's return message.
            LocalizationResource = typeof(GroutingResource);
        }

        protected override async Task<IQueryable<GroutingRecord>> CreateFilteredQueryAsync(GroutingRecordPagedAndSortedResultRequestDto input)
        {
            var query = await base.CreateFilteredQueryAsync(input);
            // Each filter applies only when its input is set; BridgeNo matches as a substring, and
            // the StartTime and EndTime bounds are both inclusive.
            query = query.WhereIf(!string.IsNullOrEmpty(input.BridgeNo),
                    _ => _.BridgeNo.Contains(input.BridgeNo))
                .WhereIf(input.ClientId != null,
                    _ => _.ClientId == input.ClientId)
                .WhereIf(input.StartTime != null,
                    _ => _.RecordTime >= input.StartTime)
                .WhereIf(input.EndTime != null,
                    _ => _.RecordTime <= input.EndTime)
                .WhereIf(input.OnlyAlarm,
                    _ => _.AlarmState != GroutingAlarmState.Normal);
            // Callers without the alarm-view permission see only Normal records, so for them
            // OnlyAlarm leaves an empty result.
            if (!await AuthorizationService.IsGrantedAsync("Grouting.GroutingRecord.ViewAlarm"))
            {
                query = query.Where(_ => _.AlarmState == GroutingAlarmState.Normal);
            }
            return query;
        }
        protected override IQueryable<GroutingRecord> ApplyDefaultSorting(IQueryable<GroutingRecord> query)
        {
            // Newest records by RecordTime come first.
            return base.ApplyDefaultSorting(query)
                .OrderByDescending(x => x.RecordTime);
        }
        protected override async Task<List<GroutingRecordDto>> MapToGetListOutputDtosAsync(List<GroutingRecord> entities)
        {
            // Client names are filled by matching device numbers against the client list, and DTOs
            // with no matching client keep their mapped ClientName.
            var clients = await _clientRepository.GetListAsync();
            return (await base.MapToGetListOutputDtosAsync(entities)).Select(dto =>
            {
                var client = clients.FirstOrDefault(x => x.DeviceNo == dto.DeviceNo);
                if (client != null)
                {
                    dto.ClientName = client.Name;
                }
                return dto;
            }).ToList();
        }

        /// <summary>
        /// Acts as an upsert keyed by device number and bridge number, so repeated uploads for one
        /// bridge add holes to the same record.
        /// </summary>
        public async override Task<GroutingRecordDto> CreateAsync(CreateUpdateGroutingRecordDto input)
        {
            var client = await _clientRepository.GetAsync(input.DeviceNo);
            if (client == null)
            {
                throw new UserFriendlyException("设备号{0}不存在", input.DeviceNo);
            }

            // Everything inside runs in the device owner's tenant, so new records and details are
            // stamped with that tenant rather than the caller's.
            using (CurrentTenant.Change(client.TenantId))
            {
                var isNew = false;
                var record = await _repository.GetAsync(input.DeviceNo, input.BridgeNo);
                if (record == null)
                {
                    record = MapToEntity(input);
                    record.TenantId = CurrentTenant.Id;
                    record.ClientId = client.Id;
                    isNew = true;
                }
                else
                {
                    // For an existing record only these four descriptive fields are refreshed from
                    // input; other fields keep their stored values.
                    record.ContractingUnit = input.ContractingUnit;
                    record.SupervisionUnit = input.SupervisionUnit;
                    record.Project = input.Project;
                    record.Engineering = input.Engineering;
                }

                var details = await _detailRepository.GetAllListAsync(record.Id);
                if (details == null)
                {
                    details = new List<GroutingDetail>();
                }
                var newDetails = new List<GroutingDetail>();
                // A detail is added only if its HoleLocation is not already stored, so existing
                // holes are never overwritten. Adding each new detail to details also drops a
                // repeated HoleLocation within the same input after its first occurrence.
                foreach (var item in input.Details)
                {
                    if (!details.Any(x => x.HoleLocation == item.HoleLocation))
                    {
						var detail = ObjectMapper.Map<CreateGroutingDetailDto, GroutingDetail>(item);
						detail.AlarmState = GetAlarmState(detail, client);
                        newDetails.Add(detail);
                        details.Add(detail);
                    }
                }

                // The record's alarm is the OR of every detail's flags, covering stored and new
                // ones. For example, one hole flagged Pressure and another flagged LoadHoldingTime
                // give a record carrying both flags.
                foreach (var item in details)
                {
                    record.AlarmState |= item.AlarmState;
                }

                if (isNew)
                {
                    record = await _repository.InsertAsync(record);
                }
                else
                {
                    record = await _repository.UpdateAsync(record);
                }
                // RecordId is assigned after the record is saved, using the Id of the entity the
                // repository returns.
                foreach (var item in newDetails)
                {
                    item.RecordId = record.Id;
                }
                // With autoSave set to true, the new details are written before the event is
                // published and the DTO is returned.
                await _detailRepository.InsertManyAsync(newDetails, true);

                var eto = ObjectMapper.Map<GroutingRecord, GroutingRecordEto>(record);
                await _distributedEventBus.PublishAsync(eto);
                return await MapToGetOutputDtoAsync(record);
            }
        }

        /// <summary>
        /// Starts from Normal and ORs in one flag per failed check. A threshold of zero or less
        /// disables its side of the check. For example, with MinPressure 0.5, MaxPressure 0 and a
        /// Pressure of 0.3, only the Pressure flag is set, and any reading of 0.5 or more passes.
        /// </summary>
        internal static GroutingAlarmState GetAlarmState(GroutingDetail detail, GroutingClient client)
        {
            var res = GroutingAlarmState.Normal;
            if ((client.MinWaterBinderRatio > 0d && detail.WaterBinderRatio < client.MinWaterBinderRatio)
                || (client.MaxWaterBinderRatio > 0d && detail.WaterBinderRatio > client.MaxWaterBinderRatio))
            {
                res |= GroutingAlarmState.WaterBinderRatio;
            }

            // Load-holding time has only a lower bound.
            if (client.MinLoadHoldingTime > 0 && detail.LoadHoldingTime < client.MinLoadHoldingTime)
            {
                res |= GroutingAlarmState.LoadHoldingTime;
            }

            if ((client.MinPressure > 0d && detail.Pressure < client.MinPressure)
                || (client.MaxPressure > 0d && detail.Pressure > client.MaxPressure))
            {
                res |= GroutingAlarmState.Pressure;
            }
            return res;
        }

        public virtual Task<PagedResultDto<GroutingRecordDto>> GetAlertListAsync(PagedAndSortedResultRequestDto input)
        {
            // Only the paging values are forwarded, so the input's sorting is ignored and the
            // default newest-first order applies.
            return GetListAsync(new() { OnlyAlarm = true, SkipCount = input.SkipCount, MaxResultCount = input.MaxResultCount });
        }

        public virtual async Task<List<GroutingRecordReportDto>> GetReportListAsync()
        {
            // Produces one entry per day from one month ago through today, with both ends
            // included, so a 30-day span yields 31 entries.
            var beginTime = DateTime.Today.AddMonths(-1);
            var endTime = DateTime.Today;
            var query = await _repository.GetQueryableAsync();
            var res = new List<GroutingRecordReportDto>();
            var tempTime = beginTime;
            while (tempTime <= endTime)
            {
                // Each day is a half-open window from midnight up to, but not including, the next
                // midnight.
                var queryable = query.Where(x => x.RecordTime >= tempTime && x.RecordTime < tempTime.AddDays(1));
                var dto = new GroutingRecordReportDto
                {
                    Day = tempTime,
                };
                dto.QualifiedCount = await _repository.AsyncExecuter.CountAsync(queryable.Where(x => x.AlarmState == GroutingAlarmState.Normal));
                // Unqualified is derived as total minus qualified, so Count always equals the
                // day's total.
                dto.UnQualifiedCount = await _repository.AsyncExecuter.CountAsync(queryable) - dto.QualifiedCount;
                dto.Count = dto.QualifiedCount + dto.UnQualifiedCount;
                res.Add(dto);
                tempTime = tempTime.AddDays(1);
            }
            return res;
        }

        /// <summary>
        /// Publishes the stored record again without changing it, using the same event type that
        /// CreateAsync sends.
        /// </summary>
        public virtual async Task RetransmissionAsync(Guid id)
        {
            var entity = await GetEntityByIdAsync(id);
            var eto = ObjectMapper.Map<GroutingRecord, GroutingRecordEto>(entity);
            await _distributedEventBus.PublishAsync(eto);
        }

        public virtual async Task<GroutingRecordCountDto> GetCountAsync()
        {
            var today = DateTime.Today;
            // Moves back to the first of the month: on day 15, AddDays(1 - 15) steps back 14 days.
            var monthFirstDay = today.AddDays(1 - today.Day);
            var query = await _repository.GetQueryableAsync();
            return new GroutingRecordCountDto
            {
                Today = await _repository.AsyncExecuter.CountAsync(query.Where(x => x.RecordTime >= today)),
                Month = await _repository.AsyncExecuter.CountAsync(query.Where(x => x.RecordTime >= monthFirstDay)),
                All = await _repository.AsyncExecuter.CountAsync(query),
                Alarm = await _repository.AsyncExecuter.CountAsync(query.Where(x => x.AlarmState != GroutingAlarmState.Normal)),
            };
        }

        /// <summary>
        /// Rescores every record of the client's device against the client's current thresholds.
        /// Records and details are saved in batches, and only those whose alarm state actually
        /// changed are saved.
        /// </summary>
        public virtual async Task<string> CheckAlarmStateAsync(Guid clientId)
        {
            var updateRecords = new List<GroutingRecord>();
            var updateDetails = new List<GroutingDetail>();
            var client = await _clientRepository.GetAsync(clientId, true);
            var entities = await _repository.GetListAsync(_ => _.DeviceNo == client.DeviceNo);
            foreach (var entity in entities)
            {
                var oldRecordAlarmState = entity.AlarmState;
                // The record's alarm is reset first so that it is rebuilt only from the rescored
                // details.
                entity.AlarmState = GroutingAlarmState.Normal;
                foreach (var detail in await _detailRepository.GetAllListAsync(entity.Id))
                {
                    var oldDetailAlarmState = detail.AlarmState;
					detail.AlarmState = GetAlarmState(detail, client);
                    if (detail.AlarmState != oldDetailAlarmState)
                    {
                        updateDetails.Add(detail);
                    }
                    // Only non-Normal detail states are ORed into the record.
                    if (detail.AlarmState > GroutingAlarmState.Normal)
                    {
                        entity.AlarmState |= detail.AlarmState;
                    }

                }
                if (entity.AlarmState != oldRecordAlarmState)
                {
                    updateRecords.Add(entity);
                }
            }
            await _repository.UpdateManyAsync(updateRecords);
            await _detailRepository.UpdateManyAsync(updateDetails);
            return L["SuccessfullyCheckAlarmState"];
        }
    }
}
