// Stand-in for the Hetzner Cloud API (and, in Valrivia.cs, each server's Valrivia instance API): a small web
// program on loopback addresses only, port 8089, serving the servers of data.json in Hetzner's JSON shape.
using System.Text.Json.Nodes;

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var servers = data["servers"]!.AsArray();
var rebooting = new HashSet<long>();

var app = WebApplication.Create(args);
app.Urls.Add("http://127.0.0.1:8089");
foreach (var server in servers)
{
    app.Urls.Add($"http://{server!["public_net"]!["ipv4"]!["ip"]}:8089");
}

// A rebooted server reads "starting" once, then its own status again.
JsonNode Read(JsonNode server)
{
    var copy = server.DeepClone();
    if (rebooting.Remove((long)server["id"]!))
    {
        copy["status"] = "starting";
    }

    return copy;
}

JsonNode? Find(long id) => servers.FirstOrDefault(s => (long)s!["id"]! == id);

var hetzner = app.MapGroup("/v1").AddEndpointFilter(async (context, next) =>
    context.HttpContext.Request.Headers.Authorization == $"Bearer {data["token"]}" ? await next(context) : Results.Unauthorized());
hetzner.MapGet("/servers", () => new JsonObject { ["servers"] = new JsonArray(servers.Select(s => Read(s!)).ToArray()) });
hetzner.MapGet("/servers/{id:long}", (long id) =>
    Find(id) is JsonNode server ? Results.Json(new JsonObject { ["server"] = Read(server) }) : Results.NotFound());
hetzner.MapPost("/servers/{id:long}/actions/reboot", (long id) =>
{
    if (Find(id) is null)
    {
        return Results.NotFound();
    }

    rebooting.Add(id);
    return Results.Json(new JsonObject
    {
        ["action"] = new JsonObject
        {
            ["id"] = Random.Shared.Next(1, int.MaxValue),
            ["command"] = "reboot_server",
            ["status"] = "running",
            ["progress"] = 0,
            ["started"] = DateTime.UtcNow.ToString("o"),
            ["resources"] = new JsonArray(new JsonObject { ["id"] = id, ["type"] = "server" }),
        },
    }, statusCode: 201);
});

app.MapValrivia(data["instances"]!);
app.Run();
