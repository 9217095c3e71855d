/*
 * Sends license activation, trial, validation and deactivation requests as JSON POSTs, and a
 * health check as a GET, all relative to the configured server address. Every POST goes through
 * PostAsync. PostAsync turns the exchange into a (Success, Response, FailureReason) tuple instead
 * of throwing on network, timeout or unparsable-body failures. A call succeeds only when the body
 * parses as the expected type and the status is a success code. A parsed error body is still
 * returned, so callers can read its Message or Result. The instance owns one HttpClient, which
 * Dispose releases.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using VelmeBex.Licensing.Models;

namespace VelmeBex.Licensing
{
    /// <summary>
    /// Talks JSON over HTTP to the VelmeBex licensing server.
    /// </summary>
    public sealed class LicenseApiClient : IDisposable
    {
        /// <summary>
        /// Web defaults write camelCase names and read case-insensitively; the same options
        /// serialize request bodies and parse replies.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private readonly HttpClient _httpClient;

        public LicenseApiClient(LicensingConfiguration configuration)
        {
            // When the 15-second timeout elapses, HttpClient raises TaskCanceledException, which
            // the catch clauses below turn into a failure result.
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // Trailing slashes are trimmed and exactly one is added, so relative paths such as
            // api/licenses/activate append to the base instead of replacing its last segment. A
            // null, relative or non-HTTP(S) address leaves BaseAddress unset; later relative
            // requests then throw InvalidOperationException and come back as failures.
            if (Uri.TryCreate(configuration.ServerBaseUrl?.TrimEnd('/') + "/", UriKind.Absolute, out Uri baseAddress)
                && (baseAddress.Scheme == Uri.UriSchemeHttp || baseAddress.Scheme == Uri.UriSchemeHttps))
            {
                _httpClient.BaseAddress = baseAddress;
            }
        }

        public Task<(bool Success, LicenseTokenResponse Response, string FailureReason)> ActivateAsync(
            string licenseKey,
            string machineFingerprint,
            string machineName,
            string email,
            CancellationToken cancellationToken)
        {
            return PostAsync<LicenseTokenResponse>(
                "api/licenses/activate",
                new { licenseKey, machineFingerprint, machineName, email },
                cancellationToken);
        }

        public Task<(bool Success, LicenseTokenResponse Response, string FailureReason)> StartTrialAsync(
            StartTrialRequest request,
            CancellationToken cancellationToken)
        {
            return PostAsync<LicenseTokenResponse>("api/licenses/trial", request, cancellationToken);
        }

        public Task<(bool Success, LicenseValidationResponse Response, string FailureReason)> ValidateAsync(
            string licenseKey,
            string machineFingerprint,
            string token)
        {
            // This call always passes CancellationToken.None, so only the client timeout can end
            // it early.
            return PostAsync<LicenseValidationResponse>(
                "api/licenses/validate",
                new { licenseKey, machineFingerprint, token },
                CancellationToken.None);
        }

        public async Task<(bool Success, string FailureReason)> DeactivateAsync(
            string licenseKey,
            string machineFingerprint,
            CancellationToken cancellationToken)
        {
            var (success, response, failureReason) = await PostAsync<LicenseTokenResponse>(
                    "api/licenses/deactivate",
                    new { licenseKey, machineFingerprint },
                    cancellationToken)
                .ConfigureAwait(false);

            // On failure, the reason prefers the transport or parse message, then the server's
            // Message, then its Result. On success the reason is null.
            return (success, success ? null : failureReason ?? response?.Message ?? response?.Result);
        }

        public async Task<bool> IsOnlineAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Any success status from the health endpoint counts as online; only the status
                // code is read.
                using var response = await _httpClient.GetAsync("api/health", cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private async Task<(bool Success, T Response, string FailureReason)> PostAsync<T>(
            string path,
            object body,
            CancellationToken cancellationToken)
            where T : class
        {
            try
            {
                // The body goes out with the same Web options, so anonymous properties such as
                // licenseKey and machineFingerprint are sent in camelCase.
                using var response = await _httpClient.PostAsJsonAsync(path, body, JsonOptions, cancellationToken)
                    .ConfigureAwait(false);
                var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

                T parsed = null;
                try
                {
                    // A body that isn't valid JSON for T is swallowed here and handled like an
                    // empty reply below. A literal JSON null also leaves parsed null.
                    parsed = JsonSerializer.Deserialize<T>(text, JsonOptions);
                }
                catch (JsonException)
                {
                }

                if (parsed == null)
                {
                    // For example, a 502 reply with an HTML body gives "Licensing server answered
                    // 502 Bad Gateway."
                    return (false, null, $"Licensing server answered {(int)response.StatusCode} {response.ReasonPhrase}.");
                }

                // A parsed body with an error status, such as a 400 carrying a Message, comes back
                // with Success false and no FailureReason, so the caller reads the server's own
                // text.
                return (response.IsSuccessStatusCode, parsed, null);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
            {
                // Only these three exception types become failure results; any other exception
                // propagates to the caller.
                return (false, null, "Unable to reach the licensing server: " + ex.Message);
            }
        }
    }
}
