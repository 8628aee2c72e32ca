using System.Net;
using System.Text.Json;
using dmsCloudService.Helpers;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;

namespace dmsCloudService.Tests
{
    public partial class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public ServiceTests (ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private async Task<string> Join (string url, string field, string items = null)
        {
            var json = await fixture.Get (url);
            return string.Join (",", (items == null ? json : json.GetProperty (items)).EnumerateArray ().Select (x => x.GetProperty (field).ToString ()));
        }

        [Fact]
        public async Task PingAnswersApplicationAndStartTime ()
        {
            var home = await fixture.Get ("home");

            Assert.Equal ("dms-cloud-service", home.GetProperty ("application").GetString ());
            Assert.Equal (StartupHelper.StartupTime.ToString ("dd MMM yyyy HH:mm:ss"), home.GetProperty ("startTime").GetString ());
        }

        [Fact]
        public async Task LocalJobsCarryTheirExportEntry ()
        {
            fixture.Execute ("INSERT OR REPLACE INTO Jobs VALUES ('LJ-1', 'Local one', 1), ('LJ-2', 'Local two', 0)");
            fixture.Service<ExportMonitor> ().Jobs["LJ-1"] = new ExportJobResponse { ChannelsCount = 3 };

            var statuses = (await fixture.Get ("api/jobs/with-statuses")).EnumerateArray ().ToDictionary (x => x.GetProperty ("identifier").GetString ());

            Assert.Contains ("LJ-1,LJ-2", await Join ("api/jobs", "identifier"));
            Assert.Equal (3, statuses["LJ-1"].GetProperty ("export").GetProperty ("channelsCount").GetInt32 ());
            Assert.Equal (JsonValueKind.Null, statuses["LJ-2"].GetProperty ("export").ValueKind);
            Assert.Equal (3, (await fixture.Get ("api/jobs/LJ-1/with-statuses")).GetProperty ("export").GetProperty ("channelsCount").GetInt32 ());
            Assert.Equal (HttpStatusCode.NoContent, (await fixture.Client.GetAsync ("api/jobs/NOPE/with-statuses")).StatusCode);
        }

        [Fact]
        public async Task CloudJobsAreImportedOnceALocalJobHasTheirIdentifier ()
        {
            fixture.Execute ("DELETE FROM Jobs WHERE Identifier = 'CJ-400'");
            var before = await Join ("api/jobs/import", "status");
            fixture.Execute ("INSERT INTO Jobs VALUES ('CJ-400', 'Well test south', 0)");

            Assert.Equal ("CJ-100,CJ-200,CJ-300,CJ-400", await Join ("api/jobs/import", "identifier"));
            Assert.EndsWith (",0", before);
            Assert.EndsWith (",2", await Join ("api/jobs/import", "status"));
        }

        [Fact]
        public async Task CloudPagesAndFiltersJobs ()
        {
            Assert.Equal ("CJ-300", await Join ("api/jobs/import/paged?skip=2&take=1", "identifier"));
            Assert.Equal ("CJ-200,CJ-300", await Join ("api/jobs/import/paged?jobTypes=Workshop&jobTypes=Simulation", "identifier"));
        }

        [Fact]
        public async Task CatalogFeedIsPagedSortedFilteredAndLookedUp ()
        {
            Assert.Equal ("Thermocouple", await Join ("api/catalog/sensors/feed?pageNumber=2&pageSize=2&sortBy=name&sortOrder=asc", "name", "items"));
            Assert.Equal ("Thermocouple,Flow meter", await Join ("api/catalog/sensors/feed?updatedAfter=2026-03-01", "name", "items"));
            Assert.Equal ("Acquisition unit B", (await fixture.Get ("api/catalog/units/feed/7a2b3c4d-5e6f-4a1b-8c2d-3e4f5a6b7c02")).GetProperty ("name").GetString ());
            Assert.Equal (HttpStatusCode.NotFound, (await fixture.Client.GetAsync ("api/catalog/units/feed/7a2b3c4d-5e6f-4a1b-8c2d-3e4f5a6b7c09")).StatusCode);
        }

        [Fact]
        public async Task CatalogTablesAreSearchedAndSorted ()
        {
            Assert.Equal ("3", await Join ("api/catalog/tables?searchTerm=SENS", "count", "items"));
            Assert.Equal ("units,sensors", await Join ("api/catalog/tables?sortBy=count&sortOrder=asc", "name", "items"));
        }
    }
}
