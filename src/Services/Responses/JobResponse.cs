/*
 * A local job row; Export holds live export progress and is null unless JobService attaches it.
 */
using dmsCloudService.Common.Enums;

namespace dmsCloudService.Services.Responses
{
    public class JobResponse
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public JobType JobType { get; set; }
        public ExportJobResponse Export { get; set; }
    }
}
