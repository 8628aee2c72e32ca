/*
 * For the given jobs, loads the channels that have at least one stored data point, each as an
 * ExportChannel with its Channel row nested.
 */
using Dapper;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Models;
using Microsoft.Data.Sqlite;

namespace dmsCloudService.Services
{
    public class ChannelService : IChannelService
    {
        private readonly IConfiguration configuration;

        public ChannelService (IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public async Task<List<ExportChannel>> GetExportChannelsByJobIdentifiers (List<string> identifiers)
        {
            using var connection = new SqliteConnection (configuration.GetConnectionString ("Dms"));
            // splitOn Id starts Channel at the Id column, so the SELECT must keep JobIdentifier
            // and UnitConnection before Id and Name.
            var channels = await connection.QueryAsync<ExportChannel, Channel, ExportChannel> (
                "SELECT JobIdentifier, UnitConnection, Id, Name FROM Channels WHERE JobIdentifier IN @identifiers AND Id IN (SELECT ChannelId FROM ChannelData)",
                (exportChannel, channel) => { exportChannel.Channel = channel; return exportChannel; }, new { identifiers }, splitOn: "Id");
            return channels.ToList ();
        }
    }
}
