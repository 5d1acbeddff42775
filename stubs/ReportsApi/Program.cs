// Stand-in for the reports API and its token endpoint, which can't be had here: only the routes that
// BrironixLiveServerStatus.ClientAPI calls, answered from the request and the users and sites in data.json.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ReportsApi
{
    public class Program
    {
        public static readonly ConcurrentDictionary<string, JsonObject> Reports = new();
        public static readonly ConcurrentDictionary<string, byte[]> Assets = new();
        private static readonly ConcurrentDictionary<string, DateTime> Tokens = new();

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
            JsonNode? Find(string list, string key, string? value) =>
                data[list]!.AsArray().FirstOrDefault(item => item![key]!.ToString() == value);

            app.MapPost("/connect/token", (HttpRequest request) =>
            {
                var form = request.Form;
                var user = Find("users", "username", form["username"]);
                if (form["grant_type"] != "password" || user == null || user["password"]!.ToString() != form["password"])
                {
                    return Results.BadRequest(new { error = "invalid_grant" });
                }

                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                Tokens[token] = DateTime.UtcNow.AddSeconds(3600);
                var claims = new JsonObject
                {
                    ["admin"] = user["admin"]!.DeepClone(),
                    ["emailAddress"] = user["emailAddress"]!.DeepClone(),
                    ["roles"] = user["roles"]!.ToJsonString(),
                    ["sites"] = user["sites"]!.ToJsonString(),
                };
                var idToken = $"{Base64Url.EncodeToString("{\"alg\":\"none\"}"u8)}.{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims.ToJsonString()))}.";
                return Results.Ok(new { access_token = token, expires_in = 3600, id_token = idToken });
            });

            var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            {
                var header = context.HttpContext.Request.Headers.Authorization.ToString();
                return header.StartsWith("Bearer ") && Tokens.TryGetValue(header[7..], out var expiry) && expiry > DateTime.UtcNow
                    ? await next(context)
                    : Results.Unauthorized();
            });

            api.MapPost("/analyserreports", (JsonObject report) =>
            {
                var id = Guid.NewGuid().ToString();
                report["id"] = id;
                report["siteName"] = Find("sites", "siteId", report["siteId"]?.ToString())?["siteName"]?.DeepClone();
                Reports[id] = report;
                return Results.Ok(report);
            });

            api.MapPut("/analyserreports", (JsonObject report) =>
            {
                var id = report["id"]?.ToString() ?? "";
                if (!Reports.ContainsKey(id))
                {
                    return Results.Text($"No report with id '{id}'", statusCode: 404);
                }

                Reports[id] = report;
                return Results.Ok();
            });

            api.MapPut("/analyserreports/{id}/asset", async (string id, HttpRequest request) =>
            {
                if (!Reports.ContainsKey(id))
                {
                    return Results.Text($"No report with id '{id}'", statusCode: 404);
                }

                var file = (await request.ReadFormAsync()).Files["file"]!;
                using var stream = new MemoryStream();
                await file.CopyToAsync(stream);
                Assets[$"{id}/{file.FileName}"] = stream.ToArray();
                return Results.Ok(new { path = file.FileName, size = file.Length });
            });

            api.MapGet("/analyserreports/speedtest", () => Results.Bytes(new byte[1024 * 1024]));

            api.MapGet("/sites/{siteId}", (string siteId) =>
                Find("sites", "siteId", siteId) is JsonNode site ? Results.Ok(site) : Results.NotFound());

            return app;
        }
    }
}
