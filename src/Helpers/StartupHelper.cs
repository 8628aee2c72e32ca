/*
 * Holds the UTC start time that Program.cs records after building the app.
 */
namespace dmsCloudService.Helpers
{
    public static class StartupHelper
    {
        public static DateTime StartupTime { get; set; }
    }
}
