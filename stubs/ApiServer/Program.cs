// Stand-in for the API gateway and the authority that the Updater calls: a client-credentials token
// for the one configured client, the latest Sidekick version computed from the MSI files in the
// releases folder, and those files. Port, client and folder come from appsettings.json or arguments
// such as --Releases <folder>.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
var releases = Path.GetFullPath(app.Configuration["Releases"]);
var tokens = new ConcurrentDictionary<string, DateTime>();

app.MapPost("/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "client_credentials" || form["client_id"] != app.Configuration["ClientId"]
        || form["client_secret"] != app.Configuration["ClientSecret"])
        return Results.Unauthorized();

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = DateTime.UtcNow.AddHours(1);
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

app.MapGet("/main/sidekick/version", (HttpRequest request) =>
{
    var authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ") || !tokens.TryGetValue(authorization[7..], out var expires) || expires < DateTime.UtcNow)
        return Results.Unauthorized();

    var latest = Directory.GetFiles(releases, "*.msi")
        .Select(path => (name: Path.GetFileName(path), version: VersionOf(path)))
        .Where(x => x.version != null)
        .OrderByDescending(x => x.version)
        .FirstOrDefault();
    if (latest.name == null)
        return Results.NotFound();

    return Results.Json(new { version = latest.version.ToString(), url = $"{request.Scheme}://{request.Host}/releases/{Uri.EscapeDataString(latest.name)}" });
});

app.MapGet("/releases/{name}", (string name) =>
{
    var path = Path.Combine(releases, Path.GetFileName(name));
    return File.Exists(path) ? Results.File(path, "application/x-msi") : Results.NotFound();
});

app.Run();

// The version is the dotted number that ends the file name, as in "Cytenia Sidekick 1.2.0.0.msi".
static Version VersionOf(string path)
{
    var match = Regex.Match(Path.GetFileNameWithoutExtension(path), @"(\d+(\.\d+){1,3})$");
    return match.Success ? Version.Parse(match.Groups[1].Value) : null;
}
