/*
 * Persists one StoredLicenseData as JSON in a single file, and hands it back only for the machine
 * fingerprint it was saved with. The path is fixed in the constructor from an environment override
 * or the local application data folder. Changing the variable later does not affect an existing
 * instance. TryLoad reports a missing, unreadable or mismatched file through its error text rather
 * than throwing. Save and Clear let file-system exceptions propagate.
 */
using System;
using System.IO;
using System.Text.Json;
using VelmeBex.Licensing.Models;

namespace VelmeBex.Licensing
{
    /// <summary>
    /// Keeps the activated license in %LOCALAPPDATA%\VelmeBex\license.json
    /// (VELMEBEX_LICENSE_FOLDER, when set, names another folder).
    /// </summary>
    public sealed class LicenseStorageService
    {
        public const string FolderEnvironmentVariable = "VELMEBEX_LICENSE_FOLDER";

        private readonly string _path;

        public LicenseStorageService()
        {
            var folder = Environment.GetEnvironmentVariable(FolderEnvironmentVariable);
            // A whitespace-only value counts as unset and falls back to the default folder.
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelmeBex");
            }

            _path = Path.Combine(folder, "license.json");
        }

        public bool TryLoad(string machineFingerprint, out StoredLicenseData data, out string error)
        {
            data = null;
            if (!File.Exists(_path))
            {
                error = "No license is stored on this device.";
                return false;
            }

            StoredLicenseData stored;
            try
            {
                stored = JsonSerializer.Deserialize<StoredLicenseData>(File.ReadAllText(_path));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                error = "The stored license could not be read: " + ex.Message;
                return false;
            }

            // A file holding JSON null also lands here and is reported as belonging to another
            // device. The comparison is ordinal, so the fingerprint must match the saved one
            // exactly, including case.
            if (stored == null || !string.Equals(stored.MachineFingerprint, machineFingerprint, StringComparison.Ordinal))
            {
                error = "The stored license belongs to another device.";
                return false;
            }

            data = stored;
            error = null;
            return true;
        }

        public void Save(StoredLicenseData data)
        {
            // The folder may not exist before the first save; CreateDirectory does nothing when it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // Replaces any license saved earlier.
            File.WriteAllText(_path, JsonSerializer.Serialize(data));
        }

        public void Clear()
        {
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }
        }
    }
}
