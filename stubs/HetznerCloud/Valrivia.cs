// Stand-in for the Valrivia instance API that runs on each managed server: GET /api/instance answers the
// instance of data.json whose key the ApiKey header names, its last backup the given hours ago.
using System.Text.Json.Nodes;

static class Valrivia
{
    public static void MapValrivia(this WebApplication app, JsonNode instances)
    {
        app.MapGet("/api/instance", (HttpRequest request) =>
        {
            if (instances[request.Headers["ApiKey"].ToString()] is not JsonObject instance)
            {
                return Results.Unauthorized();
            }

            var answer = instance.DeepClone();
            answer["backupLastModified"] = DateTime.UtcNow.AddHours(-(double)instance["backupHoursAgo"]!).ToString("o");
            answer.AsObject().Remove("backupHoursAgo");
            return Results.Json(answer);
        });
    }
}
