/*
 * Outcome of license validation and its error, if any.
 */
namespace dmsCloudService.Services.Responses
{
    public class LicenseResponse
    {
        public bool IsSuccessful { get; set; }
        public ErrorResponse Error { get; set; }
    }
}
