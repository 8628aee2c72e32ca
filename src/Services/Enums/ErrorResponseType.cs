/*
 * Severity of an ErrorResponse: the default license error uses Critical, and channel export
 * failures use Noncritical.
 */
namespace dmsCloudService.Services.Enums
{
    public enum ErrorResponseType { Critical, Noncritical }
}
