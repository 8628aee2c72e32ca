/*
 * Exercises the service end to end over HTTP, with every test in the class sharing one fixture,
 * and so one database and one pair of running hosts. Tests match fragments of the raw JSON text,
 * and they set up or inspect state through the ImportMonitor and ExportMonitor services directly.
 * Because the database persists between tests, inserts use OR REPLACE or OR IGNORE, and the export
 * tests first call Prepare to reset channel data and cancel any running export.
 */
using System.Text.Json;
using dmsCloudService.Common.Enums;
using dmsCloudService.Helpers;

namespace dmsCloudService.Tests
{
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public ServiceTests (ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Joins the given field of every element with commas. Catalog answers wrap their array in
        /// an items property, and the others are a bare array. JsonElement.ToString gives strings
        /// unquoted and numbers as digits, so statuses 0 then 2 read "0,2".
        /// </summary>
        private async Task<string> Join (string url, string field = "identifier")
        {
            var json = JsonDocument.Parse (await fixture.Text (url)).RootElement;
            return string.Join (",", (url.Contains ("catalog") ? json.GetProperty ("items") : json).EnumerateArray ().Select (x => x.GetProperty (field)));
        }

        [Fact]
        public async Task PingAnswersApplicationAndStartTime ()
        {
            // The start time is formatted to whole seconds, so it matches only the value captured
            // at startup and not the current time.
            Assert.Contains ($"\"dms-cloud-service\",\"environment\":\"Development\",\"timeZone\":\"UTC\",\"startTime\":\"{StartupHelper.StartupTime:dd MMM yyyy HH:mm:ss}\"", await fixture.Text ("home"));
        }

        [Fact]
        public async Task LocalJobsCarryTheirExportEntry ()
        {
            // OR REPLACE keeps the insert valid when the shared database already holds these rows,
            // and the third column becomes the jobType in the answer.
            fixture.Execute ("INSERT OR REPLACE INTO Jobs VALUES ('LJ-1', 'A', 1), ('LJ-2', 'B', 0)");
            // Registers an export entry for LJ-1 only; the assertions expect it in the single-job
            // with-statuses answer and not in the plain list.
            Monitor.Jobs["LJ-1"] = new ExportJobResponse { ChannelsCount = 3 };

            Assert.Contains ("\"LJ-1\",\"name\":\"A\",\"jobType\":1,\"export\":null", await fixture.Text ("api/jobs"));
            Assert.Matches ("^\\[.*\"LJ-2\",\"name\":\"B\",\"jobType\":0,\"export\":null", await fixture.Text ("api/jobs/with-statuses"));
            Assert.Contains ("\"LJ-1\",\"name\":\"A\",\"jobType\":1,\"export\":{\"channelsCount\":3", await fixture.Text ("api/jobs/LJ-1/with-statuses"));
            // An unknown identifier yields 204 No Content rather than 404.
            Assert.Equal (HttpStatusCode.NoContent, (await fixture.Client.GetAsync ("api/jobs/NOPE/with-statuses")).StatusCode);
        }

        [Fact]
        public async Task CloudJobsAreImportedOnceALocalJobHasTheirIdentifier ()
        {
            // Removing any CJ-400 row left from an earlier run makes the last status in the import
            // list 0.
            fixture.Execute ("DELETE FROM Jobs WHERE Identifier = 'CJ-400'");
            Assert.EndsWith (",0", await Join ("api/jobs/import", "status"));
            // With a local row under the same identifier, that status becomes 2.
            fixture.Execute ("INSERT INTO Jobs VALUES ('CJ-400', '', 0)");
            Assert.EndsWith (",2", await Join ("api/jobs/import", "status"));
            // Skipping two and taking one leaves CJ-300, and repeated jobTypes parameters select
            // several types at once.
            Assert.Equal ("CJ-300", await Join ("api/jobs/import/paged?skip=2&take=1"));
            Assert.Equal ("CJ-200,CJ-300", await Join ("api/jobs/import/paged?jobTypes=Workshop&jobTypes=Simulation"));
        }

        [Fact]
        public async Task CatalogFeedIsPagedSortedFilteredAndLookedUp ()
        {
            // Page 2 of size 2, sorted by name ascending, is expected to hold only Thermocouple.
            Assert.Equal ("Thermocouple", await Join ("api/catalog/sensors/feed?pageNumber=2&pageSize=2&sortBy=name&sortOrder=asc", "name"));
            Assert.Equal ("Thermocouple,Flow meter", await Join ("api/catalog/sensors/feed?updatedAfter=2026-03-01", "name"));
            // Lookup by id returns the unit, and an id not in the feed gives 404.
            Assert.Contains ("Acquisition unit B", await fixture.Text ("api/catalog/units/feed/7a2b3c4d-5e6f-4a1b-8c2d-3e4f5a6b7c02"));
            Assert.Equal (HttpStatusCode.NotFound, (await fixture.Client.GetAsync ("api/catalog/units/feed/7a2b3c4d-5e6f-4a1b-8c2d-3e4f5a6b7c09")).StatusCode);
        }

        [Fact]
        public async Task CatalogTablesAreSearched ()
        {
            // The upper-case term still finds units, so the search is expected to ignore case.
            Assert.Equal ("units", await Join ("api/catalog/tables?searchTerm=UNIT", "name"));
        }

        /// <summary>
        /// Live view of the import monitor's job dictionary, taken from the tested host's service
        /// provider.
        /// </summary>
        private IDictionary<string, ImportJobResponse> Imports => fixture.Service<ImportMonitor> ().ImportResponse.Jobs;

        /// <summary>
        /// Called with no jobs, it posts an empty list and then only waits for imports already
        /// running.
        /// </summary>
        private async Task<string> Import (params string[] jobs)
        {
            var started = await fixture.Post ("api/import/start", new { jobs });
            // Waits up to ten seconds for no job to be Importing; a timeout is ignored, and the
            // assertions then run against whatever state was reached.
            SpinWait.SpinUntil (() => Imports.Values.All (x => x.Status != ImportStatus.Importing), 10000);
            return started;
        }

        [Fact]
        public async Task ImportedJobsAreListedLocallyWithTheirChannels ()
        {
            Assert.Contains ("CJ-200", await Import ("CJ-100", "CJ-200"));
            // An imported job shows status 2, the same value a local job gives in the import list.
            Assert.Contains ("Pump overhaul\",\"jobType\":1,\"status\":2", await fixture.Text ("api/import"));
            Assert.Contains ("Well test north\",\"jobType\":0,\"status\":2", await fixture.Text ("api/jobs/import"));
            Assert.Contains ("Well test north", await fixture.Text ("api/jobs"));
            // Exactly one Temperature row for CJ-200 shows that the channels were stored under the
            // job's identifier.
            Assert.Equal (1, fixture.Execute ("SELECT COUNT(*) FROM Channels WHERE JobIdentifier = 'CJ-200' AND Name = 'Temperature'"));
        }

        [Fact]
        public async Task UnknownJobFailsAndAJobImportedTwiceKeepsOneCopyOfEachChannel ()
        {
            // CJ-999 is absent from the cloud, so its entry carries the HttpClient error text for
            // the 404.
            await Import ("CJ-100", "CJ-999");
            await Import ("CJ-100");

            Assert.Equal ("Response status code does not indicate success: 404 (Not Found).", Imports["CJ-999"].Error);
            // CJ-100 imported twice still has two channels, not four.
            Assert.Equal (2, fixture.Execute ("SELECT COUNT(*) FROM Channels WHERE JobIdentifier = 'CJ-100'"));
        }

        [Fact]
        public async Task CancelledImportLeavesNoJob ()
        {
            // An open transaction on the same file is held until after cancel is posted, and it is
            // released when the block ends.
            using (var connection = new SqliteConnection (fixture.ConnectionString))
            {
                connection.Open ();
                using var transaction = connection.BeginTransaction ();
                await fixture.Post ("api/import/start", new { jobs = new[] { "CJ-300" } });
                // Waits until the import has filled in the job's name, so cancel arrives once the
                // import is under way.
                SpinWait.SpinUntil (() => Imports["CJ-300"].Name != null, 5000);
                await fixture.Post ("api/import/cancel");
            }
            // An empty import waits for the cancelled one to leave the Importing state.
            await Import ();

            Assert.Equal (ImportStatus.Cancelled, Imports["CJ-300"].Status);
            // The cancelled job must leave no row in Jobs.
            Assert.Equal (0, fixture.Execute ("SELECT COUNT(*) FROM Jobs WHERE Identifier = 'CJ-300'"));
        }

        /// <summary>
        /// Export monitor of the tested host; tests read and change its state directly.
        /// </summary>
        private ExportMonitor Monitor => fixture.Service<ExportMonitor> ();

        // The test's own licence answer stands for this call only.
        private async Task<string> Start (params string[] jobIdentifiers)
        {
            // The saved answer is put back after the post, whatever the response.
            var licence = Monitor.LicenseResponse;
            Monitor.LicenseResponse = new LicenseResponse { IsSuccessful = true };
            var response = await fixture.Post ("api/export/start", new { jobIdentifiers });
            Monitor.LicenseResponse = licence;
            return response;
        }

        /// <summary>
        /// Brings the database to a known state: CJ-100 imported, LJ-1 present, and ChannelData
        /// holding only the rows the recursive query makes for CJ-100's Pressure channel, each
        /// being the channel Id with i twice for i from 1 to 2500. Cancelling afterwards stops any
        /// export left over from another test.
        /// </summary>
        private async Task Prepare ()
        {
            await Import ("CJ-100");
            fixture.Execute ("INSERT OR IGNORE INTO Jobs VALUES ('LJ-1', 'A', 1); DELETE FROM ChannelData; WITH RECURSIVE n(i) AS (SELECT 1 UNION SELECT i + 1 FROM n WHERE i < 2500) " +
                             "INSERT INTO ChannelData SELECT Id, i, i FROM n, Channels WHERE JobIdentifier = 'CJ-100' AND Name = 'Pressure'");
            await fixture.Post ("api/export/cancel");
        }

        [Fact]
        public async Task ExportReachesTheCloudWholeAndCompletes ()
        {
            await Prepare ();
            // The identifier is passed twice, and the start answer shows CJ-100 with no channels
            // counted yet.
            Assert.Contains ("\"CJ-100\":{\"channelsCount\":0", await Start ("CJ-100", "CJ-100"));
            // Waits up to ten seconds for every export channel to complete.
            SpinWait.SpinUntil (() => Monitor.ExportChannels.All (x => x.IsCompleted), 10000);

            Assert.Contains ("\"CJ-100\":{\"channelsCount\":1,\"exportedChannelsCount\":1,\"isCompleted\":true}", await fixture.Text ("api/export"));
            // Once the export has finished, the status reports no jobs.
            Assert.Contains ("\"jobs\":null", await fixture.Text ("api/export/status"));
            // The cloud app received every one of the 2500 rows that Prepare inserted.
            Assert.Equal (2500, DmsCloud.Program.Uploads["CJ-100/U1/Pressure"].Count);
        }

        [Fact]
        public async Task ExportStartIsRefusedWhenNothingCanBeExported ()
        {
            await Prepare ();
            // Posting directly skips Start's licence override, so the monitor's own licence answer
            // refuses the start and records the message under SystemError.
            Assert.Contains ("The license is not validated", await fixture.Post ("api/export/start", new { }));
            Assert.Contains ("\"The license is not validated\"],\"key\":\"SystemError\"", await fixture.Text ("api/export/errors"));
            // One unknown identifier is enough to refuse the whole start.
            Assert.Contains ("Job 'NOPE' is not found", await Start ("CJ-100", "NOPE"));
            Assert.Contains ("There are no identifiers", await Start ());
            Assert.Contains ("There are no channels", await Start ("LJ-1"));

            // The flag is reset right after, since the monitor is shared with later tests.
            Monitor.IsCompanyNotActivated = true;
            Assert.Contains ("The company is not activated", await Start ("CJ-100"));
            Monitor.IsCompanyNotActivated = false;

            // With an export started and LJ-1 registered, a new start for LJ-1 is refused.
            Monitor.StartExport (new ExportResponse ());
            Monitor.Jobs["LJ-1"] = new ExportJobResponse ();
            Assert.Contains ("already exporting", await Start ("LJ-1"));
        }

        [Fact]
        public async Task StoppedJobAskedForAgainIsExportedAnew ()
        {
            await Prepare ();
            await Start ("CJ-100");
            // Cancelling by job identifier requests cancellation on that job's only channel.
            await fixture.Post ("api/export/cancel/by-job-identifier/CJ-100");
            Assert.True (Monitor.ExportChannels.Single ().CancellationTokenSource.IsCancellationRequested);

            // Marking the job completed lets a new start replace its entry with a fresh channel
            // whose token is not cancelled.
            Monitor.Jobs["CJ-100"].IsCompleted = true;
            Assert.Contains ("\"CJ-100\":{\"channelsCount\":0", await Start ("CJ-100"));
            Assert.False (Monitor.ExportChannels.Single ().CancellationTokenSource.IsCancellationRequested);
        }

        [Fact]
        public async Task PausedExportIsCancelledAndThenCannotBePaused ()
        {
            await Prepare ();
            await Start ("CJ-100");
            var channel = Monitor.ExportChannels.Single ();

            // Pausing by the current ExportId answers isPaused true, and cancelling afterwards
            // keeps the pause flag while also requesting cancellation.
            Assert.Contains ("\"isPaused\":true", await fixture.Post ($"api/export/pause/{Monitor.ExportId}"));
            await fixture.Post ("api/export/cancel");

            Assert.True (channel.IsPaused && channel.CancellationTokenSource.IsCancellationRequested);
            // An id that is not the current export gives 400.
            Assert.Equal (HttpStatusCode.BadRequest, (await fixture.Client.PostAsync ($"api/export/pause/{Guid.NewGuid ()}", null)).StatusCode);
        }

        [Fact]
        public async Task DatabaseInfoNamesTheFileAndItsSqliteVersion ()
        {
            // Slicing from 12 drops the "Data Source=" prefix and leaves the file path, and the
            // doubled braces put a literal brace into the pattern. The version must start with 3,
            // and the size must start with a non-zero digit.
            Assert.Matches ($"^{{\"dataSource\":\"{fixture.ConnectionString[12..]}\",\"version\":\"3\\.[0-9.]+\",\"size\":[1-9]", await fixture.Text ("api/system/database"));
        }
    }
}
