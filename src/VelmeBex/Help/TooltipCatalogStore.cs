/*
 * Finds, reads and writes the tooltip catalog JSON and its media files among three Help folders:
 * one beside the assembly, one under the user's local application data, and an optional source
 * folder. Every path is rebuilt from the two internal base folders and the environment on each
 * access, so changing those fields redirects all later calls. Load picks a single file, and
 * SaveDevelopmentCatalog writes the same JSON to each folder it can find. The media methods look
 * up or copy files by name within the installed and source Help folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelmeBex.Help
{
    /// <summary>
    /// Reads and writes the tooltip catalog (tooltips.json) and its Media folder.
    /// The catalog ships in Help beside the assembly; the configurator also saves a copy
    /// to the user's local application data (read first) and to the source Help folder.
    /// </summary>
    public static class TooltipCatalogStore
    {
        private const string CatalogFileName = "tooltips.json";
        private const string MediaFolderName = "Media";
        private const string SourceHelpPathFileName = "source-help.path";
        private const string SourceHelpVariable = "VELMEBEX_SOURCE_HELP";

        /// <summary>
        /// Names match in any case when read. Populate fills objects that a new TooltipCatalog
        /// already holds in its properties instead of replacing them.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate
        };

        // Base folders; tests point them at temporary folders.
        internal static string AssemblyDirectory = Path.GetDirectoryName(typeof(TooltipCatalogStore).Assembly.Location);
        internal static string LocalAppDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static string InstalledHelpDirectory => Path.Combine(AssemblyDirectory, "Help");

        public static string InstalledCatalogPath => Path.Combine(InstalledHelpDirectory, CatalogFileName);

        public static string LocalAppDataCatalogPath => Path.Combine(LocalAppDataDirectory, "VelmeBex", "Help", CatalogFileName);

        /// <summary>The repository's Help folder: VELMEBEX_SOURCE_HELP, else Help\source-help.path written by the build; null when not found.</summary>
        public static string SourceHelpDirectory
        {
            get
            {
                // The environment variable wins, and the path file is read only when the variable
                // is unset or blank. If the variable names a folder that does not exist, the
                // result is null and the path file is not consulted.
                string dir = Environment.GetEnvironmentVariable(SourceHelpVariable);
                string pathFile = Path.Combine(InstalledHelpDirectory, SourceHelpPathFileName);
                if (string.IsNullOrWhiteSpace(dir) && File.Exists(pathFile))
                {
                    // Trim drops spaces or line breaks around the stored path.
                    dir = File.ReadAllText(pathFile).Trim();
                }

                return !string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir) ? dir : null;
            }
        }

        public static string SourceCatalogPath
        {
            get
            {
                string dir = SourceHelpDirectory;
                return dir == null ? null : Path.Combine(dir, CatalogFileName);
            }
        }

        public static TooltipCatalog Load()
        {
            // The per-user copy is used whenever it exists, else the installed one. With neither
            // file, or with JSON that is just null, an empty catalog results. Invalid JSON is not
            // caught and throws.
            string path = File.Exists(LocalAppDataCatalogPath) ? LocalAppDataCatalogPath : InstalledCatalogPath;
            if (!File.Exists(path))
            {
                return new TooltipCatalog();
            }

            return JsonSerializer.Deserialize<TooltipCatalog>(File.ReadAllText(path), JsonOptions) ?? new TooltipCatalog();
        }

        public static void SaveDevelopmentCatalog(TooltipCatalog catalog)
        {
            // Writes go to the source folder, then the installed folder, then the per-user folder.
            // An exception in one write stops the later ones.
            string sourcePath = SourceCatalogPath;
            if (sourcePath != null)
            {
                Write(catalog, sourcePath);
            }

            Write(catalog, InstalledCatalogPath);
            Write(catalog, LocalAppDataCatalogPath);
        }

        /// <summary>A stored media name (or a full path) as an existing full path, or null.</summary>
        public static string ResolveMediaPath(string media)
        {
            if (string.IsNullOrWhiteSpace(media))
            {
                return null;
            }

            media = media.Trim();
            if (Path.IsPathRooted(media))
            {
                return File.Exists(media) ? Path.GetFullPath(media) : null;
            }

            // Lookup order is installed Help\Media, installed Help, then the same two under the
            // source folder. A name present in both places resolves to the installed file.
            foreach (string dir in new[] { InstalledHelpDirectory, SourceHelpDirectory }.Where(d => d != null))
            {
                foreach (string candidate in new[] { Path.Combine(dir, MediaFolderName, media), Path.Combine(dir, media) })
                {
                    if (File.Exists(candidate))
                    {
                        return Path.GetFullPath(candidate);
                    }
                }
            }

            return null;
        }

        /// <summary>Copies a chosen file into the Help media folder (and the source one when known); returns the name to store.</summary>
        public static string CopyMediaToPlugin(string sourcePath)
        {
            // Only the file name is kept and returned. A file of the same name already in a Media
            // folder is overwritten.
            string name = Path.GetFileName(sourcePath);
            foreach (string dir in new[] { InstalledHelpDirectory, SourceHelpDirectory }.Where(d => d != null))
            {
                string mediaDir = Path.Combine(dir, MediaFolderName);
                Directory.CreateDirectory(mediaDir);
                string target = Path.Combine(mediaDir, name);
                // Copying a file onto itself fails, so a file already chosen from this Media
                // folder is left as it is.
                if (!string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(sourcePath, target, true);
                }
            }

            return name;
        }

        /// <summary>Writes tooltips.json and a Media folder holding the media and icon files the catalog names into the folder.</summary>
        public static (string JsonPath, string MediaDirectory, int MediaCount) ExportCatalogBundle(TooltipCatalog catalog, string folder)
        {
            string jsonPath = Path.Combine(folder, CatalogFileName);
            string mediaDir = Path.Combine(folder, MediaFolderName);
            Directory.CreateDirectory(mediaDir);
            Write(catalog, jsonPath);

            int count = 0;
            // Names come from each entry's and each default's Media and Icon, plus every icon
            // value. Blank names are dropped and duplicates are removed ignoring case. Names that
            // resolve to no file are skipped and not counted.
            var media = catalog.Entries.Values.Concat(catalog.Defaults.Values).SelectMany(c => new[] { c.Media, c.Icon })
                .Concat(catalog.Icons.Values).Where(m => !string.IsNullOrWhiteSpace(m)).Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (string resolved in media.Select(ResolveMediaPath).Where(p => p != null))
            {
                string target = Path.Combine(mediaDir, Path.GetFileName(resolved));
                if (!string.Equals(resolved, Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(resolved, target, true);
                }

                count++;
            }

            return (jsonPath, mediaDir, count);
        }

        private static void Write(TooltipCatalog catalog, string path)
        {
            // Creating the folder first lets the first save into a new per-user folder succeed.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(catalog, JsonOptions));
        }
    }
}
