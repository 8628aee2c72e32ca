using dmsCloudService.Services.Interfaces;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Nothing in this service validates a licence, so this stays empty and the export monitor's
    /// licence response stays unsuccessful.
    /// </summary>
    public class LicenseService : ILicenseService
    {
    }
}
