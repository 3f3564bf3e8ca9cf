using AutoMapper;
using CyteNia.Tools.Sidekick.DTOs.Requests;
using CyteNia.Tools.Sidekick.DTOs.Responses;
using CyteNia.Tools.Sidekick.Models;
using CyteNia.Tools.Sidekick.ViewModels;

namespace CyteNia.Tools.Sidekick.Infrastructure
{
    /// <summary>
    /// Every map the Sidekick asks for; AddAutoMapper(typeof(App)) finds this profile in the assembly.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // DateCreated is stamped by the repository.
            CreateMap<CreateFileRequest, File>()
                .ForMember(x => x.DateCreated, o => o.Ignore());
            CreateMap<File, GetFileResponse>();
            CreateMap<GetFileResponse, FileViewModel>();
            // The user is set by the caller after mapping.
            CreateMap<FileViewModel, CreateFileRequest>()
                .ForMember(x => x.LocationPath, o => o.MapFrom(x => x.Location))
                .ForMember(x => x.UserId, o => o.Ignore());
            CreateMap<CreateUserPreferenceRequest, UserPreference>();
            CreateMap<UserPreference, GetUserPreferenceResponse>();
        }
    }
}
