namespace VelmeBex.Licensing.Models
{
    /// <summary>
    /// Outcome of a license check: the status and the message shown to the user.
    /// </summary>
    public sealed class LicenseCheckResult
    {
        private LicenseCheckResult(PluginLicenseStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public PluginLicenseStatus Status { get; }

        public string Message { get; }

        public bool IsFeatureAllowed => Status is PluginLicenseStatus.Valid
            or PluginLicenseStatus.OfflineValid
            or PluginLicenseStatus.OfflineGrace;

        public static LicenseCheckResult FromStatus(PluginLicenseStatus status, string message)
        {
            return new LicenseCheckResult(status, message);
        }
    }
}
