/*
 * Job identifiers a caller asks to import from the cloud; starts as an empty list.
 */
namespace dmsCloudService.Services.Requests
{
    public class ImportRequest
    {
        public List<string> Jobs { get; set; } = new ();
    }
}
