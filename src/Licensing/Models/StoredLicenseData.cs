/*
 * Property bag that LicenseStorageService writes and reads as JSON.
 * LicenseTokenValidator.EvaluateOffline checks its fingerprint, token, device id and three dates.
 */
using System;

namespace VelmeBex.Licensing.Models
{
    /// <summary>
    /// The license kept on this device between sessions.
    /// </summary>
    public sealed class StoredLicenseData
    {
        public string LicenseKey { get; set; }
        public string Token { get; set; }
        public string MachineFingerprint { get; set; }
        public string LicenseId { get; set; }
        public string DeviceId { get; set; }
        public string ActivationId { get; set; }
        public string LicenseType { get; set; }
        public int OfflineGracePeriodDays { get; set; }
        /// <summary>
        /// Nullable because EvaluateDates never treats a null license expiry as expired.
        /// </summary>
        public DateTime? LicenseExpiresAtUtc { get; set; }
        /// <summary>
        /// Non-nullable: a value missing from the file reads as DateTime.MinValue, which counts as
        /// already passed.
        /// </summary>
        public DateTime TokenExpiresAtUtc { get; set; }
        public DateTime OfflineUntilUtc { get; set; }
        public DateTime LastOnlineValidationUtc { get; set; }
        public DateTime StoredAtUtc { get; set; }
    }
}
