/*
 * Defines AutoMapper maps from grouting record, detail and client entities to their DTOs and event
 * objects, and from input DTOs back to entities. The record map leaves ClientName unset for the
 * caller to fill.
 */
using System;
using AutoMapper;
using Zalvotia.Ics.Grouting.Records.Dtos;
using Zalvotia.Ics.Grouting.Records;
using Zalvotia.Ics.Grouting.Records.Etos;
using Zalvotia.Ics.Grouting.Clients;
using Zalvotia.Ics.Grouting.Clients.Dtos;

namespace Zalvotia.Ics.Grouting;

public class GroutingApplicationAutoMapperProfile : Profile
{
    public GroutingApplicationAutoMapperProfile()
    {
        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */

        CreateMap<GroutingRecord, GroutingRecordDto>()
            .ForMember(x => x.ClientName, x => x.Ignore());

        CreateMap<GroutingRecord, GroutingRecordEto>();

        // Only destination members are validated. Details is also excluded from source validation.
        // ServerTime always comes from the local clock at mapping time, never from the input.
        CreateMap<CreateUpdateGroutingRecordDto, GroutingRecord>(MemberList.Destination)
            .ForSourceMember(x => x.Details, options => options.DoNotValidate())
            .ForMember(x => x.ServerTime, options => options.MapFrom((s, d) => DateTime.Now));


        CreateMap<GroutingDetail, GroutingDetailDto>();
        CreateMap<GroutingDetail, GroutingDetailEto>();
        // The create and update detail DTOs both map onto the same entity. Under
        // MemberList.Destination, any entity member without a matching source member fails
        // validation.
        CreateMap<CreateGroutingDetailDto, GroutingDetail>(MemberList.Destination);
        CreateMap<UpdateGroutingDetailDto, GroutingDetail>(MemberList.Destination);

        CreateMap<GroutingClient, GroutingClientDto>();
        CreateMap<CreateUpdateGroutingClientDto, GroutingClient>(MemberList.Destination);



    }
}
