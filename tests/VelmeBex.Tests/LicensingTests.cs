/*
 * Runs the licence manager, storage and token validator against a local HTTP server that refuses
 * activations and trials. A collection fixture starts the server and points process-wide
 * environment variables at it and at a temporary licence folder. The tests in the "Licensing"
 * collection share that setup and run one after another. Each test starts from empty storage and
 * checks which status is returned, that features stay closed, and whether the licence file stays
 * on disk.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using VelmeBex.Licensing;
using VelmeBex.Licensing.Models;
using VelmeBex.LicenseServer;
using Xunit;

namespace VelmeBex.Tests;

/// <summary>
/// Starts the licence server stand-in on a free loopback port and points the licensing configuration
/// and the license storage at it and at a temporary folder, for the tests of the "Licensing" collection.
/// </summary>
public sealed class LicensingEnvironment : IDisposable
{
    private readonly HttpListener _server;

    public LicensingEnvironment()
    {
        // Binding to port 0 lets the operating system pick a free port. The probe is stopped so
        // the server can bind to that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        _server = LicenseServerStandIn.Start(port);
        // These variables apply to the whole process, and Dispose clears them again.
        Environment.SetEnvironmentVariable(LicensingConfiguration.ServerEnvironmentVariable, $"http://127.0.0.1:{port}/");
        Environment.SetEnvironmentVariable(LicenseStorageService.FolderEnvironmentVariable, Folder);
    }

    /// <summary>
    /// Auto-property initialisers run before the constructor body, so Folder is already set when
    /// the constructor stores it in the environment.
    /// </summary>
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "velmebex-licensing-" + Guid.NewGuid().ToString("N"));

    public string LicenseFile => Path.Combine(Folder, "license.json");

    public void Dispose()
    {
        _server.Close();
        Environment.SetEnvironmentVariable(LicensingConfiguration.ServerEnvironmentVariable, null);
        Environment.SetEnvironmentVariable(LicenseStorageService.FolderEnvironmentVariable, null);
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }
}

[CollectionDefinition("Licensing")]
public class LicensingCollection : ICollectionFixture<LicensingEnvironment>
{
}

[Collection("Licensing")]
public class LicensingTests
{
    private readonly LicensingEnvironment _environment;

    public LicensingTests(LicensingEnvironment environment)
    {
        _environment = environment;
        // Clearing storage for every test means no test sees a licence saved by an earlier one.
        new LicenseStorageService().Clear();
    }

    [Fact]
    public void ActivationAndTrialAreRefusedWithTheServersReason()
    {
        var manager = new LicenseManager();

        // The server refuses both requests. The activation message echoes the key, and no licence
        // file may be written.
        var activation = manager.Activate("VB-1234-5678", "owner@example.com");
        var trial = manager.StartTrial("owner@example.com", revitVersion: "2026");

        Assert.Equal(PluginLicenseStatus.Invalid, activation.Status);
        Assert.Contains("VB-1234-5678", activation.Message);
        Assert.Equal(PluginLicenseStatus.Expired, trial.Status);
        Assert.False(activation.IsFeatureAllowed || trial.IsFeatureAllowed);
        Assert.False(File.Exists(_environment.LicenseFile));
    }

    [Fact]
    public void WithoutAStoredLicenseTheGateIsClosed()
    {
        var result = new LicenseManager().EnsureLicensed(false);

        Assert.Equal(PluginLicenseStatus.NotActivated, result.Status);
        Assert.False(result.IsFeatureAllowed);
    }

    [Theory]
    [InlineData(false, PluginLicenseStatus.NotActivated)]
    [InlineData(true, PluginLicenseStatus.Invalid)]
    public void AStoredLicenseOfAnotherDeviceOrWithABadTokenIsRefused(bool thisDevice, PluginLicenseStatus expected)
    {
        // A fingerprint from another device gives NotActivated. This device's fingerprint with a
        // token that is not a signed JWT gives Invalid.
        new LicenseStorageService().Save(Stored(thisDevice ? MachineFingerprintService.Generate() : "ANOTHER-DEVICE"));

        var result = new LicenseManager().EnsureLicensed(false);

        Assert.Equal(expected, result.Status);
        Assert.False(result.IsFeatureAllowed);
    }

    [Fact]
    public void AnOnlineRefusalClearsTheStoredLicense()
    {
        new LicenseStorageService().Save(Stored(MachineFingerprintService.Generate()));
        var manager = new LicenseManager();

        // Passing true asks for an online check. The server's refusal must empty the cached
        // licence and delete the stored file.
        var result = manager.EnsureLicensed(true);

        Assert.Equal(PluginLicenseStatus.Invalid, result.Status);
        Assert.Null(manager.CachedLicense);
        Assert.False(File.Exists(_environment.LicenseFile));
    }

    [Fact]
    public void ASigningSecretWrittenIntoTheSettingsFileDoesNotOpenTheGate()
    {
        const string secret = "a-signing-secret-of-the-users-own-choosing";
        // The settings file sits next to the licensing assembly. Its shipped text is kept and
        // written back in the finally block, so later tests read the original settings.
        string settings = Path.Combine(Path.GetDirectoryName(typeof(LicensingConfiguration).Assembly.Location)!, LicensingConfiguration.FileName);
        string shipped = File.ReadAllText(settings);
        File.WriteAllText(settings, $"{{\"TokenIssuer\": \"VelmeBex.Licensing\", \"TokenSigningSecret\": \"{secret}\"}}");
        try
        {
            var data = Stored(MachineFingerprintService.Generate());
            // The token has the expected issuer, this device's fingerprint claim and a day of
            // validity, and is signed with HMAC-SHA256 using the secret written into the settings.
            // The check must still return Invalid.
            data.Token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                "VelmeBex.Licensing",
                claims: new[] { new Claim("machine_fingerprint", data.MachineFingerprint) },
                expires: DateTime.UtcNow.AddDays(1),
                signingCredentials: new SigningCredentials(
                    new SymmetricSecurityKey(Encoding.UTF8.GetBytes(secret)), SecurityAlgorithms.HmacSha256)));
            new LicenseStorageService().Save(data);

            var result = new LicenseManager().EnsureLicensed(false);

            Assert.Equal(PluginLicenseStatus.Invalid, result.Status);
            Assert.False(result.IsFeatureAllowed);
        }
        finally
        {
            File.WriteAllText(settings, shipped);
        }
    }

    [Theory]
    [InlineData(null, PluginLicenseStatus.TokenExpired)]
    [InlineData(-1, PluginLicenseStatus.Expired)]
    public void OfflineAnExpiredTokenPastTheGraceOrAnExpiredLicenseIsRefused(int? licenseDays, PluginLicenseStatus expected)
    {
        // The token expired 30 days ago and the offline window closed 23 days ago. With no licence
        // expiry the result is TokenExpired; with a licence that expired a day ago it is Expired.
        var data = Stored("THIS-DEVICE");
        data.TokenExpiresAtUtc = DateTime.UtcNow.AddDays(-30);
        data.OfflineUntilUtc = DateTime.UtcNow.AddDays(-23);
        data.LicenseExpiresAtUtc = licenseDays.HasValue ? DateTime.UtcNow.AddDays(licenseDays.Value) : null;

        var result = new LicenseTokenValidator(new LicensingConfiguration()).EvaluateOffline(data, "THIS-DEVICE");

        Assert.Equal(expected, result.Status);
        Assert.False(result.IsFeatureAllowed);
    }

    /// <summary>
    /// Builds a licence for the given fingerprint: the token is valid for one more day, the offline
    /// window for seven, and the last online check is set to now.
    /// </summary>
    private static StoredLicenseData Stored(string fingerprint)
    {
        return new StoredLicenseData
        {
            LicenseKey = "VB-1234-5678",
            Token = "header.payload.signature",
            MachineFingerprint = fingerprint,
            TokenExpiresAtUtc = DateTime.UtcNow.AddDays(1),
            OfflineUntilUtc = DateTime.UtcNow.AddDays(7),
            LastOnlineValidationUtc = DateTime.UtcNow
        };
    }
}
