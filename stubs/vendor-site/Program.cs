// STAND-IN: not the vendor's web site. It serves, over HTTPS on 127.0.0.1, what the desktop app
// asks of https://vendor.example, https://drarara.example, https://product.example and
// https://central.example, so that runs and tests stay on this machine:
//   - a licence server that always refuses (it signs nothing and holds no key);
//   - /api/MyNetworks.aspx, the customer's networks, kept in memory;
//   - /api/Version.aspx, the version manifest read from a file (a setting) at each request;
//   - the buy pages, which sell nothing (a billing stand-in answers unpaid).
// Settings (command line or environment): Cert and CertKey, the PEM certificate and key served
// for the four names; Port (443); ManifestPath, the manifest file.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

var builder = WebApplication.CreateBuilder(args);
var cfg = builder.Configuration;
var cert = X509Certificate2.CreateFromPemFile(
    cfg["Cert"] ?? throw new InvalidOperationException("the Cert setting (PEM certificate) is required"), cfg["CertKey"]);
builder.WebHost.ConfigureKestrel(k =>
    k.Listen(IPAddress.Loopback, int.Parse(cfg["Port"] ?? "443"), l => l.UseHttps(cert)));
var app = builder.Build();

var manifestPath = cfg["ManifestPath"] ?? Path.Combine(AppContext.BaseDirectory, "version.json");
var customers = new Dictionary<string, List<Network>>();   // licence key + email → networks

const string Refusal = "This stand-in licence server issues no trials, activations or licences.";
foreach (var path in new[] { "/api/Trial.aspx", "/api/Activate.aspx", "/api/MyLicense.aspx", "/api/PublicKey.aspx" })
    app.MapMethods(path, new[] { "GET", "POST" }, () => Results.Text(Refusal, statusCode: 403));

app.MapPost("/api/MyNetworks.aspx", (NetworksRequest r) =>
{
    IResult Fail(int status, string error) => Results.Json(new { ok = false, error }, statusCode: status);
    if (string.IsNullOrWhiteSpace(r.LicenseKey) || string.IsNullOrWhiteSpace(r.Email))
        return Fail(400, "licenseKey and email are required");
    lock (customers)
    {
        var key = r.LicenseKey + "\n" + r.Email;
        if (!customers.TryGetValue(key, out var networks))
            customers[key] = networks = new List<Network> { Network.For("default", r.Email.Replace("/", ""), 5) };
        var name = (r.Name ?? "").Trim();
        switch (r.Action)
        {
            case "list":
                return Results.Json(new { ok = true, networks });
            case "create":
                if (name.Length == 0 || r.MaxDevices < 1) return Fail(400, "a name and maxDevices of at least 1 are required");
                if (networks.Any(n => n.Name == name)) return Fail(409, $"a network named '{name}' already exists");
                var created = Network.For(name, r.Email + "/" + name, r.MaxDevices);
                networks.Add(created);
                return Results.Json(new { ok = true, network = created });
            case "delete":
                var found = networks.FirstOrDefault(n => n.Name == name);
                if (found is null) return Fail(404, $"no network named '{name}'");
                if (!found.Tenant.Contains('/')) return Fail(400, "the default network cannot be deleted");
                networks.Remove(found);
                return Results.Json(new { ok = true });
            default:
                return Fail(400, $"unknown action '{r.Action}'");
        }
    }
});

app.MapGet("/api/Version.aspx", (string? app) =>
    app == "SOLMELIA" && File.Exists(manifestPath)
        ? Results.Text(File.ReadAllText(manifestPath), "application/json")
        : Results.NotFound());

app.MapMethods("/", new[] { "GET", "HEAD" }, () => Results.Text("SOLMELIA vendor site stand-in"));
const string NothingToBuy = "<!DOCTYPE html><html><body><h1>SOLMELIA</h1><p>Nothing can be bought here: this is a stand-in for the vendor's shop.</p></body></html>";
foreach (var path in new[] { "/buy.html", "/api/Buy.aspx" })
    app.MapGet(path, () => Results.Content(NothingToBuy, "text/html", Encoding.UTF8));

app.Run();

record NetworksRequest(string? LicenseKey, string? Email, string? Action, string? Name, int MaxDevices);

record Network(string Name, string Tenant, string Token, int MaxDevices)
{
    /// <summary>The join token is "v2." + base64url(tenant), the form the desktop's Add network wizard reads.</summary>
    public static Network For(string name, string tenant, int maxDevices)
        => new(name, tenant, "v2." + Convert.ToBase64String(Encoding.UTF8.GetBytes(tenant)).TrimEnd('=').Replace('+', '-').Replace('/', '_'), maxDevices);
}
