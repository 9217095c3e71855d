/*
 * Coordinates plugin licensing through one process-wide instance that owns an API client, a local
 * storage service and a token validator, all built together in Initialize from loaded
 * configuration and a machine fingerprint. Public calls first make sure those collaborators exist,
 * then read or replace the cached stored license and the last check result under one lock. License
 * checks evaluate the cached token offline and call the server only when the offline result or the
 * time since the last online validation calls for it. Activation, trial start and successful
 * online revalidation all end in PersistActivation, which validates the returned token, saves it
 * and recomputes the offline result. The synchronous wrappers block on the async versions through
 * a thread-pool task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelmeBex.Licensing.Models;

namespace VelmeBex.Licensing
{
    /// <summary>
    /// Central facade for VelmeBex plugin licensing.
    /// </summary>
    public sealed class LicenseManager
    {
        /// <summary>
        /// Created on first access to Current; the default Lazy mode makes that construction run
        /// once even when several threads race.
        /// </summary>
        private static readonly Lazy<LicenseManager> Instance = new Lazy<LicenseManager>(() => new LicenseManager());

        /// <summary>
        /// Guards the collaborator fields, the cached license and the last check while they are
        /// read or replaced; network calls are made outside it.
        /// </summary>
        private readonly object _sync = new object();
        private LicenseApiClient _apiClient;
        private LicenseStorageService _storageService;
        private LicenseTokenValidator _tokenValidator;
        /// <summary>
        /// Starts with defaults so the field is never null before Initialize replaces it with the
        /// loaded configuration.
        /// </summary>
        private LicensingConfiguration _configuration = new LicensingConfiguration();
        /// <summary>
        /// Empty until Initialize runs; MachineFingerprint returns it without triggering
        /// initialization.
        /// </summary>
        private string _machineFingerprint = string.Empty;
        private StoredLicenseData _cachedLicense;
        /// <summary>
        /// Null means no check has run since the last Initialize; GetLastCheckResult turns that
        /// into a NotActivated result.
        /// </summary>
        private LicenseCheckResult _lastCheck;

        public static LicenseManager Current => Instance.Value;

        public string MachineFingerprint => _machineFingerprint;

        /// <summary>
        /// Cached license data last loaded or activated on this machine (may be null).
        /// </summary>
        public StoredLicenseData CachedLicense
        {
            get
            {
                lock (_sync)
                {
                    return _cachedLicense;
                }
            }
        }

        /// <summary>
        /// Rebuilds every collaborator from freshly loaded configuration, disposing the previous
        /// API client first so repeated calls do not leave it open. The fingerprint is generated
        /// before storage is read because TryLoad receives it; a failed load leaves no cached
        /// license, and the last check is reset so a result from before the rebuild is not
        /// reported.
        /// </summary>
        public void Initialize()
        {
            lock (_sync)
            {
                _configuration = LicensingConfiguration.Load();
                _apiClient?.Dispose();
                _apiClient = new LicenseApiClient(_configuration);
                _storageService = new LicenseStorageService();
                _tokenValidator = new LicenseTokenValidator(_configuration);
                _machineFingerprint = MachineFingerprintService.Generate();

                if (_storageService.TryLoad(_machineFingerprint, out StoredLicenseData cached, out _))
                {
                    _cachedLicense = cached;
                }
                else
                {
                    _cachedLicense = null;
                }

                _lastCheck = null;
            }
        }

        /// <summary>
        /// Ensures a valid license is available before any feature is used.
        /// Uses the offline token first; performs cloud validation when needed.
        /// </summary>
        public LicenseCheckResult EnsureLicensed(bool attemptOnlineRefresh = true)
        {
            EnsureInitialized();

            StoredLicenseData cached;
            LicenseTokenValidator validator;
            LicensingConfiguration configuration;
            string fingerprint;

            // Fields are copied to locals under the lock so the online call below works on one
            // consistent snapshot even if Initialize or a deactivation swaps them meanwhile.
            lock (_sync)
            {
                cached = _cachedLicense;
                validator = _tokenValidator;
                configuration = _configuration;
                fingerprint = _machineFingerprint;

                if (cached == null)
                {
                    _lastCheck = LicenseCheckResult.FromStatus(
                        PluginLicenseStatus.NotActivated,
                        "Enter a license key to activate VelmeBex on this device.");
                    return _lastCheck;
                }

                var offline = validator.EvaluateOffline(cached, fingerprint);
                if (!attemptOnlineRefresh)
                {
                    _lastCheck = offline;
                    return offline;
                }

                // Goes online when the offline status is OfflineGrace or TokenExpired, when the
                // configured interval since the last online validation has passed, or when the
                // offline result does not allow features. For example, with an interval of 24
                // hours and a last validation 30 hours ago, the server is consulted even if the
                // token is still valid offline.
                var shouldRefreshOnline = offline.Status is PluginLicenseStatus.OfflineGrace or PluginLicenseStatus.TokenExpired
                    || (DateTime.UtcNow - cached.LastOnlineValidationUtc) >= TimeSpan.FromHours(configuration.OnlineValidationIntervalHours)
                    || !offline.IsFeatureAllowed;

                if (!shouldRefreshOnline)
                {
                    _lastCheck = offline;
                    return offline;
                }
            }

            // Runs after the lock is released: the work runs on a pool thread that takes _sync
            // itself, so holding the lock here while blocking would wait forever.
            var onlineResult = RunSync(() => ValidateOnlineAsync(cached, fingerprint, configuration));

            lock (_sync)
            {
                _lastCheck = onlineResult;
            }

            return onlineResult;
        }

        /// <summary>
        /// Alias for feature entry points.
        /// </summary>
        public LicenseCheckResult EnsureValidForFeature()
        {
            return EnsureLicensed(attemptOnlineRefresh: true);
        }

        public LicenseCheckResult GetLastCheckResult()
        {
            lock (_sync)
            {
                return _lastCheck ?? LicenseCheckResult.FromStatus(
                    PluginLicenseStatus.NotActivated,
                    "License has not been checked yet.");
            }
        }

        public async Task<LicenseCheckResult> ActivateAsync(
            string licenseKey,
            string email = null,
            CancellationToken cancellationToken = default)
        {
            EnsureInitialized();

            // Only the persist step below is locked; the network round trip is not.
            var (success, response, failureReason) = await _apiClient.ActivateAsync(
                    licenseKey,
                    _machineFingerprint,
                    MachineFingerprintService.GetMachineName(),
                    email,
                    cancellationToken)
                .ConfigureAwait(false);

            // A reported success without a token counts as failure, and the explicit failure
            // reason takes precedence over the response's Result code when mapping.
            if (!success || response?.Token == null)
            {
                var apiFailure = failureReason ?? response?.Result;
                return MapApiFailure(apiFailure, response?.Message);
            }

            lock (_sync)
            {
                return PersistActivation(licenseKey, response);
            }
        }

        public LicenseCheckResult Activate(string licenseKey, string email = null)
        {
            return RunSync(() => ActivateAsync(licenseKey, email, CancellationToken.None));
        }

        public async Task<LicenseCheckResult> StartTrialAsync(
            string email = null,
            string companyName = null,
            string contactName = null,
            string revitVersion = null,
            CancellationToken cancellationToken = default)
        {
            EnsureInitialized();

            // Blank optional fields are sent as null and the others trimmed; the plugin version
            // comes from this assembly and is null when it has none.
            var request = new StartTrialRequest
            {
                MachineFingerprint = _machineFingerprint,
                MachineName = MachineFingerprintService.GetMachineName(),
                Email = string.IsNullOrWhiteSpace(email) ? null : email.Trim(),
                CompanyName = string.IsNullOrWhiteSpace(companyName) ? null : companyName.Trim(),
                ContactName = string.IsNullOrWhiteSpace(contactName) ? null : contactName.Trim(),
                PluginVersion = typeof(LicenseManager).Assembly.GetName().Version?.ToString(),
                RevitVersion = string.IsNullOrWhiteSpace(revitVersion) ? null : revitVersion.Trim()
            };

            var (success, response, failureReason) = await _apiClient.StartTrialAsync(request, cancellationToken)
                .ConfigureAwait(false);

            if (!success || response?.Token == null)
            {
                var apiFailure = failureReason ?? response?.Result;
                return MapApiFailure(apiFailure, response?.Message);
            }

            // Unlike activation, the key comes from the server response, so a trial without one
            // cannot be stored.
            var licenseKey = response.LicenseKey;
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                return LicenseCheckResult.FromStatus(
                    PluginLicenseStatus.Invalid,
                    "Server did not return a trial license key.");
            }

            lock (_sync)
            {
                return PersistActivation(licenseKey, response);
            }
        }

        public LicenseCheckResult StartTrial(
            string email = null,
            string companyName = null,
            string contactName = null,
            string revitVersion = null)
        {
            return RunSync(() => StartTrialAsync(email, companyName, contactName, revitVersion, CancellationToken.None));
        }

        public async Task<LicenseCheckResult> DeactivateAsync(CancellationToken cancellationToken = default)
        {
            EnsureInitialized();

            string licenseKey;
            lock (_sync)
            {
                if (_cachedLicense == null)
                {
                    return LicenseCheckResult.FromStatus(PluginLicenseStatus.NotActivated, "No active license on this device.");
                }

                // The key is copied under the lock because _cachedLicense can be cleared by
                // another call while the server request is in flight.
                licenseKey = _cachedLicense.LicenseKey;
            }

            var (success, failureReason) = await _apiClient.DeactivateAsync(licenseKey, _machineFingerprint, cancellationToken)
                .ConfigureAwait(false);

            lock (_sync)
            {
                // Local data is cleared whether or not the server call succeeded, so the device
                // ends unlicensed either way; a failure only changes the returned result, while
                // _lastCheck still records the deactivation.
                _storageService.Clear();
                _cachedLicense = null;
                _lastCheck = LicenseCheckResult.FromStatus(PluginLicenseStatus.NotActivated, "License deactivated.");

                if (!success)
                {
                    return LicenseCheckResult.FromStatus(
                        PluginLicenseStatus.Invalid,
                        failureReason ?? "License was removed locally, but server deactivation failed.");
                }

                return _lastCheck;
            }
        }

        public void Deactivate()
        {
            // The result is discarded, so callers of this wrapper cannot tell whether server
            // deactivation failed.
            RunSync(() => DeactivateAsync(CancellationToken.None));
        }

        private async Task<LicenseCheckResult> ValidateOnlineAsync(
            StoredLicenseData cached,
            string fingerprint,
            LicensingConfiguration configuration)
        {
            // When the server is unreachable, the offline evaluation is reused if it still allows
            // features; otherwise OnlineRequired is reported.
            if (!await _apiClient.IsOnlineAsync().ConfigureAwait(false))
            {
                var offline = _tokenValidator.EvaluateOffline(cached, fingerprint);
                if (offline.IsFeatureAllowed)
                {
                    return offline;
                }

                return LicenseCheckResult.FromStatus(
                    PluginLicenseStatus.OnlineRequired,
                    "Unable to reach the licensing server and the offline grace period has expired.");
            }

            var (success, response, failureReason) = await _apiClient.ValidateAsync(
                    cached.LicenseKey,
                    fingerprint,
                    cached.Token)
                .ConfigureAwait(false);

            // A fresh token is repackaged as an activation response that keeps the cached
            // license's identifiers, taking from the validate response only the token, type,
            // expiry, grace period and result text. Expiry falls back to the subscription period
            // end, and a grace period of zero or less falls back to configuration.
            if (success && !string.IsNullOrWhiteSpace(response?.Token))
            {
                var tokenResponse = new LicenseTokenResponse
                {
                    Token = response.Token,
                    LicenseId = cached.LicenseId,
                    DeviceId = cached.DeviceId,
                    ActivationId = cached.ActivationId,
                    LicenseType = response.LicenseType ?? cached.LicenseType,
                    ExpiresAtUtc = response.ExpiresAtUtc ?? response.SubscriptionPeriodEndUtc,
                    OfflineGracePeriodDays = response.OfflineGracePeriodDays > 0
                        ? response.OfflineGracePeriodDays
                        : configuration.OfflineGracePeriodDays,
                    Result = response.Result,
                    Message = response.Message
                };

                lock (_sync)
                {
                    return PersistActivation(cached.LicenseKey, tokenResponse);
                }
            }

            // Here the response Result wins over the failure reason, the reverse of the activation
            // path, and the failure reason also serves as the message when the response has none.
            var apiFailure = response?.Result ?? failureReason;
            var mapped = MapApiFailure(apiFailure, response?.Message ?? failureReason);

            lock (_sync)
            {
                // Revoked, Expired and Invalid remove the stored license. Because unrecognized
                // codes map to Invalid, any unknown server result clears it too; other statuses
                // keep the license and return the offline result if it still permits features.
                if (mapped.Status is PluginLicenseStatus.Revoked
                    or PluginLicenseStatus.Expired
                    or PluginLicenseStatus.Invalid)
                {
                    _storageService.Clear();
                    _cachedLicense = null;
                }
                else
                {
                    // _cachedLicense may already have been replaced or cleared by another call, so
                    // the snapshot taken before the request is the fallback.
                    var offline = _tokenValidator.EvaluateOffline(_cachedLicense ?? cached, fingerprint);
                    if (offline.IsFeatureAllowed)
                    {
                        return offline;
                    }
                }
            }

            return mapped;
        }

        /// <summary>
        /// Callers hold _sync. The token is checked against this machine's fingerprint and the
        /// response device id before anything is saved; a failing token returns Invalid and leaves
        /// stored data and _lastCheck untouched.
        /// </summary>
        private LicenseCheckResult PersistActivation(string licenseKey, LicenseTokenResponse response)
        {
            if (string.IsNullOrWhiteSpace(response.Token))
            {
                return LicenseCheckResult.FromStatus(PluginLicenseStatus.Invalid, "Server did not return a license token.");
            }

            var tokenValidation = _tokenValidator.Validate(response.Token, _machineFingerprint, response.DeviceId);
            if (!tokenValidation.IsValid)
            {
                return LicenseCheckResult.FromStatus(PluginLicenseStatus.Invalid, tokenValidation.FailureReason);
            }

            // If configuration says 7 days, a response grace of 0 gives 7 and a response of 30
            // gives 30.
            var offlineGraceDays = response.OfflineGracePeriodDays > 0
                ? response.OfflineGracePeriodDays
                : _configuration.OfflineGracePeriodDays;

            // Token-derived values fill gaps in the response: device id and license expiry come
            // from validation when missing, a missing token expiry is taken as now, and a missing
            // offline deadline becomes now plus the grace days. Both timestamps are set to now,
            // which restarts the online interval checked in EnsureLicensed.
            var stored = new StoredLicenseData
            {
                LicenseKey = licenseKey.Trim(),
                Token = response.Token,
                MachineFingerprint = _machineFingerprint,
                LicenseId = response.LicenseId,
                DeviceId = response.DeviceId ?? tokenValidation.DeviceId,
                ActivationId = response.ActivationId,
                OfflineGracePeriodDays = offlineGraceDays,
                LicenseExpiresAtUtc = response.ExpiresAtUtc ?? tokenValidation.LicenseExpiresAtUtc,
                TokenExpiresAtUtc = tokenValidation.TokenExpiresAtUtc ?? DateTime.UtcNow,
                OfflineUntilUtc = tokenValidation.OfflineUntilUtc ?? DateTime.UtcNow.AddDays(offlineGraceDays),
                LastOnlineValidationUtc = DateTime.UtcNow,
                StoredAtUtc = DateTime.UtcNow,
                LicenseType = response.LicenseType
            };

            _storageService.Save(stored);
            _cachedLicense = stored;

            // The returned result is the offline evaluation of the saved data, not the server's
            // result code.
            var result = _tokenValidator.EvaluateOffline(stored, _machineFingerprint);
            _lastCheck = result;
            return result;
        }

        private static LicenseCheckResult MapApiFailure(string apiResult, string message)
        {
            // A null code becomes empty and falls through to the default case.
            var normalized = apiResult?.Trim() ?? string.Empty;
            PluginLicenseStatus status;

            switch (normalized)
            {
                case nameof(PluginLicenseStatus.Revoked):
                    status = PluginLicenseStatus.Revoked;
                    break;
                case nameof(PluginLicenseStatus.Expired):
                    status = PluginLicenseStatus.Expired;
                    break;
                case nameof(PluginLicenseStatus.Deactivated):
                    status = PluginLicenseStatus.Deactivated;
                    break;
                // Suspended has no status of its own and is reported as Deactivated.
                case "Suspended":
                    status = PluginLicenseStatus.Deactivated;
                    break;
                case nameof(PluginLicenseStatus.NotActivated):
                    status = PluginLicenseStatus.NotActivated;
                    break;
                case nameof(PluginLicenseStatus.DeviceLimitReached):
                    status = PluginLicenseStatus.DeviceLimitReached;
                    break;
                // A trial already used on this machine is reported as Expired.
                case "TrialAlreadyUsed":
                    status = PluginLicenseStatus.Expired;
                    break;
                // Listed explicitly though they yield the same status as the default case.
                case "NotFound":
                case "InvalidKey":
                    status = PluginLicenseStatus.Invalid;
                    break;
                default:
                    status = PluginLicenseStatus.Invalid;
                    break;
            }

            // The server message is preferred, then the raw code, then a generic text.
            return LicenseCheckResult.FromStatus(status, message ?? apiResult ?? "License operation failed.");
        }

        public async Task<bool> CheckServerReachableAsync(CancellationToken cancellationToken = default)
        {
            EnsureInitialized();
            return await _apiClient.IsOnlineAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Checked without the lock, so two concurrent first calls may both run Initialize;
        /// Initialize itself locks, and the later call rebuilds the collaborators again.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_apiClient == null || _storageService == null || _tokenValidator == null)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Task.Run moves the async work to the thread pool before blocking, so its continuations
        /// do not need the calling thread's synchronization context; GetAwaiter().GetResult()
        /// rethrows the original exception rather than an AggregateException.
        /// </summary>
        private static T RunSync<T>(Func<Task<T>> operation)
        {
            return Task.Run(operation).GetAwaiter().GetResult();
        }
    }
}
