// Stands in for the DMS cloud and its token service; every answer is computed from cloud.json.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;

namespace DmsCloud
{
    public record Item (Guid Id, string Name, DateTimeOffset UpdatedAt);
    public record Table (string Name, int Count, DateTimeOffset UpdatedAt);
    public record Channel (string UnitConnection, string Name);
    public record Job (string Identifier, string Name, int JobType, List<Channel> Channels);
    public record Cloud (Dictionary<string, List<Item>> Catalog, List<Job> Jobs);
    public record Point (string Time, double Value);
    public record Upload (string UnitConnection, string Channel, List<Point> Points);

    public class Program
    {
        public static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, double>> Uploads = new ();

        public static void Main (string[] args) => Build (args).Run ();

        public static WebApplication Build (string[] args)
        {
            var app    = WebApplication.CreateBuilder (args).Build ();
            var cloud  = JsonSerializer.Deserialize<Cloud> (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "cloud.json")), JsonSerializerOptions.Web);
            var tokens = new ConcurrentDictionary<string, bool> ();

            app.Use (async (context, next) =>
            {
                if (context.Request.Path == "/connect/token" || tokens.ContainsKey (context.Request.Headers.Authorization.ToString ().Replace ("Bearer ", "")))
                    await next ();
                else
                    context.Response.StatusCode = 401;
            });

            app.MapPost ("connect/token", () =>
            {
                var token = Guid.NewGuid ().ToString ("N");
                tokens[token] = true;
                return new { access_token = token };
            });

            app.MapGet ("api/catalog/{entity}/feed", (string entity, int pageNumber, int pageSize, DateTimeOffset? updatedAfter, string sortBy, string sortOrder) =>
                Page (cloud.Catalog.GetValueOrDefault (entity, []).Where (x => !(x.UpdatedAt <= updatedAfter)), pageNumber, pageSize, sortBy, sortOrder));

            app.MapGet ("api/catalog/{entity}/feed/{id}", (string entity, Guid id) =>
                cloud.Catalog.GetValueOrDefault (entity, []).Where (x => x.Id == id).Select (Results.Ok).FirstOrDefault (Results.NotFound ()));

            app.MapGet ("api/catalog/tables", (int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder) =>
                Page (cloud.Catalog.Where (x => x.Key.Contains (searchTerm ?? "", StringComparison.OrdinalIgnoreCase))
                                   .Select (x => new Table (x.Key, x.Value.Count, x.Value.Max (y => y.UpdatedAt))), pageNumber, pageSize, sortBy, sortOrder));

            app.MapGet ("api/jobs", (int skip, int take, int[] jobTypes) =>
                cloud.Jobs.Where (x => jobTypes.Length == 0 || jobTypes.Contains (x.JobType)).Skip (skip).Take (take).Select (x => new { x.Identifier, x.Name, x.JobType }));

            app.MapGet ("api/jobs/{identifier}", (string identifier) =>
                cloud.Jobs.Where (x => x.Identifier == identifier).Select (Results.Ok).FirstOrDefault (Results.NotFound ()));

            app.MapPost ("api/jobs/{identifier}/data", (string identifier, Upload upload) =>
            {
                var key    = $"{identifier}/{upload.UnitConnection}/{upload.Channel}";
                var stored = Uploads.GetOrAdd (key, _ => new ());
                upload.Points.ForEach (x => stored[x.Time] = x.Value);
                app.Logger.LogInformation ("{Key}: {Count} points", key, upload.Points.Count);
            });

            return app;
        }

        private static object Page<T> (IEnumerable<T> items, int pageNumber, int pageSize, string sortBy, string sortOrder)
        {
            var all    = items.ToList ();
            var field  = typeof (T).GetProperty (sortBy ?? "", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            var sorted = sortOrder == "desc" ? all.OrderByDescending (x => field?.GetValue (x)) : all.OrderBy (x => field?.GetValue (x));
            return new { items = sorted.Skip ((pageNumber - 1) * pageSize).Take (pageSize), totalCount = all.Count };
        }
    }
}
