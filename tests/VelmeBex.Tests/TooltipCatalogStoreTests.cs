/*
 * Exercises TooltipCatalogStore with its two static directories pointed into a unique temp folder.
 * The constructor redirects them, and Dispose restores the captured originals and removes the
 * folder, so no test writes to the real plugin or user locations. xUnit builds a new instance for
 * each test, so each test gets its own fresh root. The tests cover a save and load round trip, the
 * user copy taking precedence, exporting with media, missing media, and clamping of the delay
 * values.
 */
using System.IO;
using VelmeBex.Help;
using Xunit;

namespace VelmeBex.Tests;

public class TooltipCatalogStoreTests : IDisposable
{
    /// <summary>
    /// The Guid in "N" format adds 32 hex digits with no hyphens, giving each instance its own
    /// folder.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "VelmeBexTooltips" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Field initializers run before the constructor body, so the original paths are captured
    /// before they are overwritten.
    /// </summary>
    private readonly string _assemblyDirectory = TooltipCatalogStore.AssemblyDirectory;
    private readonly string _localAppDataDirectory = TooltipCatalogStore.LocalAppDataDirectory;

    public TooltipCatalogStoreTests()
    {
        TooltipCatalogStore.AssemblyDirectory = Path.Combine(_root, "plugin");
        TooltipCatalogStore.LocalAppDataDirectory = Path.Combine(_root, "local");
    }

    public void Dispose()
    {
        TooltipCatalogStore.AssemblyDirectory = _assemblyDirectory;
        TooltipCatalogStore.LocalAppDataDirectory = _localAppDataDirectory;
        // Some tests never create the root, so it is checked for first; the delete is recursive.
        if (Directory.Exists(_root))
            Directory.Delete(_root, true);
    }

    /// <summary>
    /// Builds one entry, WidthBox, that also applies to LengthBox, with a hover delay of 300 ms.
    /// </summary>
    private static TooltipCatalog Catalog(string title, string media = "")
    {
        var catalog = new TooltipCatalog { HoverDelayMs = 300 };
        catalog.Entries["WidthBox"] = new TooltipContent { Title = title, Media = media, AlsoApplyTo = { "LengthBox" } };
        return catalog;
    }

    [Fact]
    public void SavedCatalogLoadsBackWithItsEntries()
    {
        TooltipCatalogStore.SaveDevelopmentCatalog(Catalog("Shed width"));

        TooltipCatalog loaded = TooltipCatalogStore.Load();

        Assert.Equal(300, loaded.HoverDelayMs);
        // The lower-case key must find the entry saved as WidthBox, so the loaded dictionary's
        // keys match without regard to case.
        Assert.Equal("Shed width", loaded.Entries["widthbox"].Title);
        Assert.Equal(new[] { "LengthBox" }, loaded.Entries["WidthBox"].AlsoApplyTo);
        Assert.True(File.Exists(TooltipCatalogStore.InstalledCatalogPath));
    }

    [Fact]
    public void UserCopyWinsOverInstalledOne()
    {
        TooltipCatalogStore.SaveDevelopmentCatalog(Catalog("Installed"));
        // A bare JSON catalog with only a title is written to the local copy's path, and Load must
        // return it over the installed catalog.
        File.WriteAllText(TooltipCatalogStore.LocalAppDataCatalogPath, "{ \"Entries\": { \"WidthBox\": { \"Title\": \"Mine\" } } }");

        Assert.Equal("Mine", TooltipCatalogStore.Load().Entries["WidthBox"].Title);
    }

    [Fact]
    public void ExportWritesCatalogAndCopiesItsMedia()
    {
        string picked = Path.Combine(_root, "picked.png");
        // WriteAllBytes does not create directories, so the root is made first.
        Directory.CreateDirectory(_root);
        File.WriteAllBytes(picked, new byte[] { 1, 2, 3 });
        string stored = TooltipCatalogStore.CopyMediaToPlugin(picked);
        string export = Path.Combine(_root, "export");

        // The catalog's Media is the value CopyMediaToPlugin returned, and the export must write
        // tooltips.json and copy the one file it names.
        var (jsonPath, mediaDir, mediaCount) = TooltipCatalogStore.ExportCatalogBundle(Catalog("Width", stored), export);

        Assert.Equal(Path.Combine(export, "tooltips.json"), jsonPath);
        Assert.Contains("picked.png", File.ReadAllText(jsonPath));
        Assert.Equal(1, mediaCount);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(mediaDir, "picked.png")));
    }

    [Fact]
    public void MissingMediaResolvesToNull()
    {
        Assert.Null(TooltipCatalogStore.ResolveMediaPath("nowhere.gif"));
    }

    /// <summary>
    /// A negative value falls back to the default, a value above the cap is cut to the maximum, and
    /// an in-range value stays unchanged.
    /// </summary>
    [Theory]
    [InlineData(-1, TooltipCatalog.DefaultHoverDelayMs, -1, TooltipCatalog.DefaultMediaRevealDelayMs)]
    [InlineData(5000, TooltipCatalog.MaxHoverDelayMs, 20000, TooltipCatalog.MaxMediaRevealDelayMs)]
    [InlineData(700, 700, 1200, 1200)]
    public void DelaysAreClamped(int hover, int expectedHover, int reveal, int expectedReveal)
    {
        var catalog = new TooltipCatalog { HoverDelayMs = hover, MediaRevealDelayMs = reveal };

        Assert.Equal(expectedHover, catalog.GetClampedHoverDelayMs());
        Assert.Equal(expectedReveal, catalog.GetClampedMediaRevealDelayMs());
    }
}
