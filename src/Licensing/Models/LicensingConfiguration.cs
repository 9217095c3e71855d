/*
 * Builds the licensing settings in three steps. It starts from the property defaults, replaces
 * them wholesale with licensing.json when that file sits beside the assembly, then lets an
 * environment variable override only the server address.
 */
using System;
using System.IO;
using System.Text.Json;

namespace VelmeBex.Licensing.Models
{
    /// <summary>
    /// Licensing settings, read from licensing.json beside the add-in assembly.
    /// VELMEBEX_LICENSE_SERVER, when set, replaces the server address.
    /// </summary>
    public sealed class LicensingConfiguration
    {
        public const string FileName = "licensing.json";
        public const string ServerEnvironmentVariable = "VELMEBEX_LICENSE_SERVER";

        public string ServerBaseUrl { get; set; } = string.Empty;
        public string TokenIssuer { get; set; } = string.Empty;
        /// <summary>
        /// These defaults survive only when the file is absent or omits the property, because
        /// deserialization sets just the members present in the JSON.
        /// </summary>
        public double OnlineValidationIntervalHours { get; set; } = 24;
        public int OfflineGracePeriodDays { get; set; } = 7;

        public static LicensingConfiguration Load()
        {
            var configuration = new LicensingConfiguration();
            // A null directory falls back to empty, so the file name resolves against the current
            // directory.
            var folder = Path.GetDirectoryName(typeof(LicensingConfiguration).Assembly.Location) ?? string.Empty;
            var path = Path.Combine(folder, FileName);

            if (File.Exists(path))
            {
                // A file holding JSON null keeps the defaults, and malformed JSON throws to the
                // caller. Default serializer options are used, so property names must match case
                // exactly.
                configuration = JsonSerializer.Deserialize<LicensingConfiguration>(File.ReadAllText(path))
                    ?? configuration;
            }

            var server = Environment.GetEnvironmentVariable(ServerEnvironmentVariable);
            if (!string.IsNullOrWhiteSpace(server))
            {
                // The override is trimmed here; LicenseApiClient later trims trailing slashes and
                // adds a single one.
                configuration.ServerBaseUrl = server.Trim();
            }

            return configuration;
        }
    }
}
