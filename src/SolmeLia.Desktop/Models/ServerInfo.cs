/*
 * Holds one server entry read from JSON with snake_case names; Display formats it and drops the
 * city part when City is empty.
 */
using System.Text.Json.Serialization;

namespace SolmeLia.Desktop.Models;

public class ServerInfo
{
    [JsonPropertyName("id")]        public string Id { get; set; } = "";
    [JsonPropertyName("region")]    public string Region { get; set; } = "";
    [JsonPropertyName("city")]      public string City { get; set; } = "";
    [JsonPropertyName("load_pct")]  public int LoadPct { get; set; }

    public string Display => string.IsNullOrEmpty(City)
        ? $"{Region} — {LoadPct}%"
        : $"{City} ({Region}) — {LoadPct}%";
}
