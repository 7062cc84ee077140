using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace SolmeLia.Desktop.Services;

// A network belonging to a customer's license.
public class CustomerNetwork
{
    public string name { get; set; } = "";
    public string tenant { get; set; } = "";
    public string token { get; set; } = "";
    public int maxDevices { get; set; }

    /// <summary>A tenant that is empty or has no '/' marks the customer's default network.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool isDefault => string.IsNullOrEmpty(tenant) || !tenant.Contains("/");

    [System.Text.Json.Serialization.JsonIgnore]
    public string displayName => isDefault ? Loc.Instance.T("net.default_name") : name;

    /// <summary>The default network cannot be deleted.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool canDelete => !isDefault;
}

// JSON client for the website's network management API, keyed by license key and email.
public class CentralNetworksClient
{
    private const string Base = "https://vendor.example";
    /// <summary>
    /// Web defaults make property names case-insensitive, which matches the camelCase JSON to these
    /// lowercase properties.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// One shared client for the whole process reuses connections; 20 seconds covers a slow server.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    /// <summary>Lists the customer's networks.</summary>
    public async Task<List<CustomerNetwork>> ListAsync(string licenseKey, string email)
    {
        var e = await PostAsync(new { licenseKey, email, action = "list" });
        // An absent list becomes empty, so callers never receive null.
        return e.networks ?? new List<CustomerNetwork>();
    }

    /// <summary>Creates a network capped at the given number of devices.</summary>
    public async Task<CustomerNetwork> CreateAsync(string licenseKey, string email, string name, int maxDevices)
    {
        var e = await PostAsync(new { licenseKey, email, action = "create", name, maxDevices });
        // If the reply has no network, a placeholder holding only the requested name is returned.
        return e.network ?? new CustomerNetwork { name = name };
    }

    /// <summary>Deletes a network by name.</summary>
    public async Task DeleteAsync(string licenseKey, string email, string name)
    {
        // A failure throws from PostAsync; the success payload is not inspected.
        await PostAsync(new { licenseKey, email, action = "delete", name });
    }

    private async Task<Envelope> PostAsync(object body)
    {
        var resp = await Http.PostAsJsonAsync($"{Base}/api/MyNetworks.aspx", body, Json);
        var raw = await resp.Content.ReadAsStringAsync();
        // A non-success status turns the server's "error" field, or the raw body when there is
        // none, into the exception message.
        if (!resp.IsSuccessStatusCode)
        {
            var msg = raw;
            try
            {
                var o = JsonSerializer.Deserialize<Envelope>(raw, Json);
                if (!string.IsNullOrEmpty(o?.error)) msg = o!.error!;
            }
            catch { }
            throw new Exception(msg);
        }
        // A 2xx reply with "ok" false is not treated as an error here.
        return JsonSerializer.Deserialize<Envelope>(raw, Json) ?? new Envelope();
    }

    private class Envelope
    {
        public bool ok { get; set; }
        public string? error { get; set; }
        public List<CustomerNetwork>? networks { get; set; }
        public CustomerNetwork? network { get; set; }
    }
}
