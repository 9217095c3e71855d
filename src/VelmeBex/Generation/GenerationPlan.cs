using System.Linq;
using Autodesk.Revit.DB;
using VelmeBex.Tracking;

namespace VelmeBex.Generation;

/// <summary>
/// Immutable output from dry-run planning. The Revit document remains
/// unchanged while building this model.
/// </summary>
public sealed class PreparedGeneration
{
    public PreparedGeneration(
        VelmeBexDataModel snapshot,
        GenerationManifest? manifest,
        GenerationPlan plan)
    {
        Snapshot = snapshot;
        Manifest = manifest;
        Plan = plan;
    }

    public VelmeBexDataModel Snapshot { get; }

    public GenerationManifest? Manifest { get; }

    public GenerationPlan Plan { get; }
}

public sealed class GenerationResult
{
    public GenerationResult(bool changed, int createdCount, int deletedCount)
    {
        Changed = changed;
        CreatedCount = createdCount;
        DeletedCount = deletedCount;
    }

    public bool Changed { get; }

    public int CreatedCount { get; }

    public int DeletedCount { get; }
}
