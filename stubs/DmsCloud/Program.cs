// Stands in for the DMS cloud and its token service: a small minimal API over cloud.json that pages,
// sorts and filters that data, hands out tokens and keeps uploaded channel data in memory.
using System.Collections.Concurrent;
using System.Text.Json;

namespace DmsCloud
{
    public class Program
    {
        // Uploaded points per "job/unitConnection/channel", one value per time.
        public static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, double>> Uploads = new ();

        public static void Main (string[] args) => Build (args).Run ();

        public static WebApplication Build (string[] args)
        {
            var app     = WebApplication.CreateBuilder (args).Build ();
            var cloud   = JsonDocument.Parse (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "cloud.json"))).RootElement;
            var catalog = cloud.GetProperty ("catalog");
            var jobs    = cloud.GetProperty ("jobs").EnumerateArray ().ToList ();
            var tokens  = new ConcurrentDictionary<string, bool> ();

            app.Use (async (context, next) =>
            {
                if (context.Request.Path != "/connect/token" && !tokens.ContainsKey (context.Request.Headers.Authorization.ToString ().Replace ("Bearer ", "")))
                    context.Response.StatusCode = 401;
                else
                    await next ();
            });

            app.MapPost ("connect/token", () =>
            {
                var token = Guid.NewGuid ().ToString ("N");
                tokens[token] = true;
                return new { access_token = token };
            });

            app.MapGet ("api/catalog/{entity}/feed", (string entity, int pageNumber, int pageSize, DateTimeOffset? updatedAfter, string sortBy, string sortOrder) =>
                Page (Items (catalog, entity).Where (x => updatedAfter == null || x.GetProperty ("updatedAt").GetDateTimeOffset () > updatedAfter), pageNumber, pageSize, sortBy, sortOrder));

            app.MapGet ("api/catalog/{entity}/feed/{id}", (string entity, string id) =>
                Items (catalog, entity).Where (x => Text (x, "id") == id).Select (Results.Ok).FirstOrDefault (Results.NotFound ()));

            app.MapGet ("api/catalog/tables", (int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder) =>
                Page (catalog.EnumerateObject ()
                             .Where (x => string.IsNullOrEmpty (searchTerm) || x.Name.Contains (searchTerm, StringComparison.OrdinalIgnoreCase))
                             .Select (x => JsonSerializer.SerializeToElement (new
                             {
                                 name      = x.Name,
                                 count     = x.Value.GetArrayLength (),
                                 updatedAt = x.Value.EnumerateArray ().Max (y => y.GetProperty ("updatedAt").GetDateTimeOffset ())
                             })), pageNumber, pageSize, sortBy, sortOrder));

            app.MapGet ("api/jobs", (int skip, int take, int[] jobTypes) =>
                jobs.Where (x => jobTypes.Length == 0 || jobTypes.Contains (x.GetProperty ("jobType").GetInt32 ()))
                    .Skip (skip).Take (take)
                    .Select (x => new { identifier = Text (x, "identifier"), name = Text (x, "name"), jobType = x.GetProperty ("jobType").GetInt32 () }));

            app.MapGet ("api/jobs/{identifier}", (string identifier) =>
                jobs.Where (x => Text (x, "identifier") == identifier).Select (Results.Ok).FirstOrDefault (Results.NotFound ()));

            return app;
        }

        private static string Text (JsonElement item, string field) => item.GetProperty (field).GetString ();

        private static IEnumerable<JsonElement> Items (JsonElement catalog, string entity) =>
            catalog.TryGetProperty (entity, out var items) ? items.EnumerateArray () : [];

        private static object Page (IEnumerable<JsonElement> items, int pageNumber, int pageSize, string sortBy, string sortOrder)
        {
            var all    = items.ToList ();
            var sorted = sortOrder == "desc" ? all.OrderByDescending (x => Key (x, sortBy)) : all.OrderBy (x => Key (x, sortBy));
            return new { items = sorted.Skip ((pageNumber - 1) * pageSize).Take (pageSize), totalCount = all.Count };
        }

        private static object Key (JsonElement item, string field) =>
            !item.TryGetProperty (field ?? "", out var value) ? null
            : value.ValueKind == JsonValueKind.Number ? value.GetDouble ()
            : value.GetString ();
    }
}
