namespace SolmeLia.Desktop.Licensing;

/// <summary>Outcome of an online activation / server-truth validation.</summary>
public record ActivationResult(bool Success, LicenseToken? Token, string? Error);
