/*
 * Enumerates the license states the licensing code can report, covering online, offline, grace and
 * activation outcomes.
 */
namespace VelmeBex.Licensing.Models
{
    public enum PluginLicenseStatus
    {
        Valid,
        Expired,
        Invalid,
        OfflineValid,
        OfflineExpired,
        Revoked,
        NotActivated,
        Deactivated,
        DeviceLimitReached,
        NetworkUnavailable,
        OfflineGrace,
        TokenExpired,
        OnlineRequired
    }
}
