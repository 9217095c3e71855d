using System;

namespace VelmeBex.Licensing.Models
{
    /// <summary>
    /// Answer of the licensing server to an activation or a trial request.
    /// </summary>
    public sealed class LicenseTokenResponse
    {
        public string Token { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseId { get; set; }
        public string DeviceId { get; set; }
        public string ActivationId { get; set; }
        public string LicenseType { get; set; }
        public DateTime? ExpiresAtUtc { get; set; }
        public int OfflineGracePeriodDays { get; set; }
        public string Result { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Answer of the licensing server to an online validation.
    /// </summary>
    public sealed class LicenseValidationResponse
    {
        public string Token { get; set; }
        public string LicenseType { get; set; }
        public DateTime? ExpiresAtUtc { get; set; }
        public DateTime? SubscriptionPeriodEndUtc { get; set; }
        public int OfflineGracePeriodDays { get; set; }
        public string Result { get; set; }
        public string Message { get; set; }
    }

    public sealed class StartTrialRequest
    {
        public string MachineFingerprint { get; set; }
        public string MachineName { get; set; }
        public string Email { get; set; }
        public string CompanyName { get; set; }
        public string ContactName { get; set; }
        public string PluginVersion { get; set; }
        public string RevitVersion { get; set; }
    }

    /// <summary>
    /// What a signed license token says once its signature, issuer and device are checked.
    /// </summary>
    public sealed class TokenValidationResult
    {
        public bool IsValid { get; set; }
        public string FailureReason { get; set; }
        public string DeviceId { get; set; }
        public DateTime? LicenseExpiresAtUtc { get; set; }
        public DateTime? TokenExpiresAtUtc { get; set; }
        public DateTime? OfflineUntilUtc { get; set; }
    }
}
