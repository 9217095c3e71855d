/*
 * Decides whether a stored license lets the features run without contacting the server.
 * EvaluateOffline first rejects a missing token or a foreign fingerprint, then checks the stored
 * dates. Only when those allow use does it verify the token through Validate. It then rechecks the
 * dates using the token's claims, falling back to stored values for any claim the token lacks.
 * Validate checks the HS256 signature and issuer, then matches the machine_fingerprint and
 * device_id claims. EvaluateDates maps the three dates to Expired, Valid, OfflineGrace or
 * TokenExpired, in that order of precedence.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using VelmeBex.Licensing.Models;
using TokenValidationResult = VelmeBex.Licensing.Models.TokenValidationResult;

namespace VelmeBex.Licensing
{
    /// <summary>
    /// Checks the signed license token (HS256 JWT) the licensing server issues, and decides offline
    /// whether a stored license may be used.
    /// </summary>
    public sealed class LicenseTokenValidator
    {
        /// <summary>The HS256 key of the product's build; never a setting. It ships empty here, so no token validates.</summary>
        private const string TokenSigningSecret = "";

        private readonly LicensingConfiguration _configuration;

        public LicenseTokenValidator(LicensingConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Checks signature, issuer, machine fingerprint and device. The token's lifetime is
        /// left to <see cref="EvaluateOffline"/>, which allows the offline grace period.
        /// </summary>
        public TokenValidationResult Validate(string token, string machineFingerprint, string deviceId)
        {
            if (string.IsNullOrWhiteSpace(TokenSigningSecret))
            {
                return Invalid("No license token signing key is configured.");
            }

            JwtSecurityToken jwt;
            try
            {
                // The issuer must equal the configured TokenIssuer; the audience is not checked.
                var parameters = new TokenValidationParameters
                {
                    ValidIssuer = _configuration.TokenIssuer,
                    ValidateAudience = false,
                    ValidateLifetime = false,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(TokenSigningSecret))
                };
                new JwtSecurityTokenHandler().ValidateToken(token, parameters, out SecurityToken validated);
                jwt = (JwtSecurityToken)validated;
            }
            catch (Exception ex)
            {
                // Any failure from the handler, such as a bad signature, wrong issuer or malformed
                // text, becomes an invalid result carrying the handler's message instead of an
                // exception.
                return Invalid("The license token is not valid: " + ex.Message);
            }

            // A token without this claim reads as null and fails against any non-null fingerprint.
            if (!string.Equals(Claim(jwt, "machine_fingerprint"), machineFingerprint, StringComparison.Ordinal))
            {
                return Invalid("The license token was issued for another device.");
            }

            var tokenDeviceId = Claim(jwt, "device_id");
            // The device check runs only when the caller has a device id. With none stored, the
            // token's own device_id is accepted and returned.
            if (!string.IsNullOrEmpty(deviceId) && !string.Equals(tokenDeviceId, deviceId, StringComparison.Ordinal))
            {
                return Invalid("The license token does not match this activation.");
            }

            return new TokenValidationResult
            {
                IsValid = true,
                DeviceId = tokenDeviceId,
                LicenseExpiresAtUtc = UnixTime(Claim(jwt, "license_expires_at")),
                TokenExpiresAtUtc = jwt.ValidTo == DateTime.MinValue ? null : jwt.ValidTo,
                OfflineUntilUtc = UnixTime(Claim(jwt, "offline_until"))
            };
        }

        public LicenseCheckResult EvaluateOffline(StoredLicenseData data, string machineFingerprint)
        {
            if (data == null || string.IsNullOrWhiteSpace(data.Token))
            {
                return LicenseCheckResult.FromStatus(
                    PluginLicenseStatus.NotActivated,
                    "Enter a license key to activate VelmeBex on this device.");
            }

            // This runs before any date or signature work and uses the same wording TryLoad gives
            // for a mismatched file.
            if (!string.Equals(data.MachineFingerprint, machineFingerprint, StringComparison.Ordinal))
            {
                return LicenseCheckResult.FromStatus(PluginLicenseStatus.Invalid, "The stored license belongs to another device.");
            }

            // One timestamp is shared by both date checks, so they judge against the same instant.
            var now = DateTime.UtcNow;
            // Checking the stored dates first reports an expired license or an ended grace period
            // without verifying the token.
            var stored = EvaluateDates(data.LicenseExpiresAtUtc, data.TokenExpiresAtUtc, data.OfflineUntilUtc, now);
            if (!stored.IsFeatureAllowed)
            {
                return stored;
            }

            var validation = Validate(data.Token, machineFingerprint, data.DeviceId);
            if (!validation.IsValid)
            {
                return LicenseCheckResult.FromStatus(PluginLicenseStatus.Invalid, validation.FailureReason);
            }

            // Token claims take precedence over stored dates. For example, a stored token expiry
            // in the past with a token exp still in the future yields Valid.
            return EvaluateDates(
                validation.LicenseExpiresAtUtc ?? data.LicenseExpiresAtUtc,
                validation.TokenExpiresAtUtc ?? data.TokenExpiresAtUtc,
                validation.OfflineUntilUtc ?? data.OfflineUntilUtc,
                now);
        }

        private static LicenseCheckResult EvaluateDates(
            DateTime? licenseExpiresAtUtc,
            DateTime tokenExpiresAtUtc,
            DateTime offlineUntilUtc,
            DateTime now)
        {
            // A null license expiry compares as false, so a license without an end date never
            // takes this branch.
            if (licenseExpiresAtUtc <= now)
            {
                return LicenseCheckResult.FromStatus(
                    PluginLicenseStatus.Expired,
                    $"The VelmeBex license expired on {licenseExpiresAtUtc.Value.ToLocalTime():d}.");
            }

            // With now at noon, a token expiring at 18:00 gives Valid whatever the offline date.
            // One expiring at 09:00 gives OfflineGrace when offline-until is tomorrow, and
            // TokenExpired when offline-until has also passed.
            if (tokenExpiresAtUtc > now)
            {
                return LicenseCheckResult.FromStatus(PluginLicenseStatus.Valid, "License is valid.");
            }

            if (offlineUntilUtc > now)
            {
                return LicenseCheckResult.FromStatus(
                    PluginLicenseStatus.OfflineGrace,
                    $"Working offline; connect to the licensing server before {offlineUntilUtc.ToLocalTime():g}.");
            }

            return LicenseCheckResult.FromStatus(
                PluginLicenseStatus.TokenExpired,
                "The offline grace period has ended; connect to the licensing server to continue.");
        }

        private static string Claim(JwtSecurityToken jwt, string type)
        {
            // The first claim of the given type wins; an absent claim gives null.
            return jwt.Claims.FirstOrDefault(c => c.Type == type)?.Value;
        }

        private static DateTime? UnixTime(string value)
        {
            // For example, "86400" becomes one day after the Unix epoch in UTC; null, empty or
            // non-numeric text gives null.
            return long.TryParse(value, out long seconds) ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime : null;
        }

        private static TokenValidationResult Invalid(string reason)
        {
            return new TokenValidationResult { IsValid = false, FailureReason = reason };
        }
    }
}
