/*
 * File path, SQLite version and size in bytes of the local database.
 */
namespace dmsCloudService.Services.Responses
{
    public class DatabaseInfo
    {
        public string DataSource { get; set; }
        public string Version { get; set; }
        public long Size { get; set; }
    }
}
