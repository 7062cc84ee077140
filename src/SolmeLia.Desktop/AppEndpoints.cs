namespace SolmeLia.Desktop;

/// <summary>
/// Central endpoint catalogue for clients.
/// </summary>
internal static class AppEndpoints
{
    /// <summary>Central licence host (legacy verification endpoint).</summary>
    public const string CentralHost = "https://central.example";

    /// <summary>VPN server host (this product's API + Buy.aspx + licensing).</summary>
    public const string ProductHost = "https://product.example";
}
