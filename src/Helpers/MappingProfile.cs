/*
 * AutoMapper profile that copies ExportJobResponse into ExportJobResponseShort by matching
 * property names, leaving out IsPaused.
 */
using AutoMapper;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Helpers
{
    public class MappingProfile : Profile
    {
        public MappingProfile ()
        {
            CreateMap<ExportJobResponse, ExportJobResponseShort> ();
        }
    }
}
