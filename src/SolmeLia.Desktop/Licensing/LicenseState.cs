using System.Runtime.Versioning;

namespace SolmeLia.Desktop.Licensing;

public enum LicenseState
{
    /// <summary>
    /// This state is also returned when the token cannot be decrypted or parsed, or when no public
    /// key is available.
    /// </summary>
    NotActivated,   // no token on disk
    Valid,          // token present, verified, machine matches, not expired
    Tampered,       // token present but signature invalid / file edited
    WrongMachine,   // token signed OK but belongs to a different machine
    Expired,        // token signed OK but past its expiry date
}
