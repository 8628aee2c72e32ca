/*
 * Contract with no members, registered as a singleton in Program.cs.
 */
namespace dmsCloudService.Services.Interfaces
{
    public interface ILicenseService
    {
    }
}
