/*
 * AutoMapper maps for reading changes: ChangeItem maps by matching names, and Change does too
 * except ChangeTitle and EntityType, which pass through ToSpacedWords.
 */
using AutoMapper;
using SeldeLia.DevKit.Tracking.Dtos;
using SeldeLia.DevKit.Tracking.Domain;
using SeldeLia.DevKit.Core.Extensions;

namespace SeldeLia.DevKit.Tracking.Infrastructure;

internal class MappingProfile : Profile
{
    public MappingProfile()
    {
        CreateMap<ChangeItem, GetChangeItemDto>();
        CreateMap<Change, GetChangeDto>()
            .ForMember(dest => dest.ChangeTitle,
                opt => opt.MapFrom(src => src.ChangeTitle.ToSpacedWords()))
            .ForMember(dest => dest.EntityType,
                opt => opt.MapFrom(src => src.EntityType.ToSpacedWords()));
    }
}
