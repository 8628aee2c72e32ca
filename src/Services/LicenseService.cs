/*
 * Has no members; it only satisfies the ILicenseService registration.
 */
using dmsCloudService.Services.Interfaces;

namespace dmsCloudService.Services
{
    public class LicenseService : ILicenseService
    {
    }
}
