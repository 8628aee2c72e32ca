/*
 * Supplies a bearer token for calls to the cloud API.
 */
namespace dmsCloudService.Services.Interfaces
{
    public interface IAuthService
    {
        Task<string> GetAccessToken ();
    }
}
