namespace SolmeLia.Desktop.Licensing;

/// <summary>
/// Request body for licence requests.
/// </summary>
public record MyLicenseRequest
{
    /// <summary>
    /// This default matches LicenseKeyProvider.ProductCode and the token payload's default.
    /// </summary>
    public string ProductCode { get; init; } = "SOLMELIA";
    public string MachineFingerprint { get; init; } = "";
    public string? CustomerEmail { get; init; }
}
