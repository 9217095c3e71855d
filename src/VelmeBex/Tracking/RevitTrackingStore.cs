using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace VelmeBex.Tracking;

/// <summary>
/// Keeps the <see cref="GenerationManifest"/> in the document, as JSON in extensible storage on a DataStorage element,
/// and tags each generated element with its generation id, source key, role and run id.
/// </summary>
public sealed class RevitTrackingStore
{
    private static readonly Guid ManifestSchemaId = new("7d0e6a52-3f0b-4c86-9a51-5b3f2c1e8d41");
    private static readonly Guid TagSchemaId = new("c2b9f4a8-6e17-4d3a-b0f5-91a8e7d2c634");
    private static readonly object SchemaLock = new();

    private readonly Document _document;
    private Dictionary<string, Element> _tagged = new(StringComparer.Ordinal);

    public RevitTrackingStore(Document document)
    {
        _document = document;
    }

    public GenerationManifest? Load()
    {
        var storage = FindManifestStorage();
        if (storage is null)
            return null;
        var json = storage.GetEntity(ManifestSchema).Get<string>("Manifest");
        return string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<GenerationManifest>(json);
    }

    /// <summary>Like <see cref="Load"/>, but a manifest that cannot be read counts as none.</summary>
    public GenerationManifest? TryLoadExisting()
    {
        try
        {
            return Load();
        }
        catch (Exception)
        {
            return null;
        }
    }

    public void Save(GenerationManifest manifest)
    {
        var storage = FindManifestStorage() ?? DataStorage.Create(_document);
        var entity = new Entity(ManifestSchema);
        entity.Set("Manifest", JsonSerializer.Serialize(manifest));
        storage.SetEntity(entity);
    }

    public Element? FindManifestStorage() =>
        new FilteredElementCollector(_document)
            .OfClass(typeof(DataStorage))
            .FirstOrDefault(x => x.GetEntity(ManifestSchema).IsValid());

    public void Tag(Element element, string generationId, string sourceKey, string role, string runId)
    {
        var entity = new Entity(TagSchema);
        entity.Set("GenerationId", generationId);
        entity.Set("SourceKey", sourceKey);
        entity.Set("Role", role);
        entity.Set("RunId", runId);
        element.SetEntity(entity);
    }

    /// <summary>Indexes the elements tagged for <paramref name="generationId"/> by source key, for <see cref="Resolve"/>.</summary>
    public void ScanTaggedElements(string generationId)
    {
        _tagged = new Dictionary<string, Element>(StringComparer.Ordinal);
        foreach (var element in new FilteredElementCollector(_document).WhereElementIsNotElementType())
        {
            var tag = element.GetEntity(TagSchema);
            if (tag.IsValid() && tag.Get<string>("GenerationId") == generationId)
                _tagged[tag.Get<string>("SourceKey")] = element;
        }
    }

    /// <summary>The element a tracked entry stands for: by its unique id, else by its tag; null when it is gone.</summary>
    public Element? Resolve(TrackedElement tracked)
    {
        var element = _document.GetElement(tracked.UniqueId);
        if (element is not null && element.IsValidObject)
            return element;
        return _tagged.TryGetValue(tracked.SourceKey, out var tagged) && tagged.IsValidObject ? tagged : null;
    }

    private static Schema ManifestSchema => GetSchema(ManifestSchemaId, "VelmeBexGenerationManifest", "Manifest");

    private static Schema TagSchema => GetSchema(TagSchemaId, "VelmeBexElementTag", "GenerationId", "SourceKey", "Role", "RunId");

    private static Schema GetSchema(Guid id, string name, params string[] fields)
    {
        lock (SchemaLock)
        {
            var schema = Schema.Lookup(id);
            if (schema is not null)
                return schema;
            var builder = new SchemaBuilder(id);
            builder.SetSchemaName(name);
            foreach (var field in fields)
                builder.AddSimpleField(field, typeof(string));
            return builder.Finish();
        }
    }
}
