/*
 * Holds the data passed from planning to applying a generation. PreparedGeneration bundles the
 * snapshot, the manifest (null when nothing is tracked yet) and the plan, so Apply works from
 * exactly what was planned. GenerationPlan holds one GenerationChange per desired phase, and
 * GenerationResult reports what Apply did.
 */
using System.Collections.Generic;
using System.Linq;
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

/// <summary>
/// Apply returns Changed false with zero counts when the plan has only Unchanged entries.
/// </summary>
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

/// <summary>What a run will do: one change per desired phase, in phase order.</summary>
public sealed class GenerationPlan
{
    /// <summary>
    /// The planner sets this to a new GUID string, and Apply tags it onto each element it creates.
    /// </summary>
    public string RunId { get; set; } = string.Empty;

    public bool IsFirstTrackedRun { get; set; }

    public List<DesiredPhase> DesiredPhases { get; set; } = new();

    public List<GenerationChange> Changes { get; } = new();

    /// <summary>
    /// An empty Changes list also yields false.
    /// </summary>
    public bool HasChanges => Changes.Any(x => x.Kind != GenerationChangeKind.Unchanged);
}

public sealed class GenerationChange
{
    public string PhaseKey { get; set; } = string.Empty;

    public GenerationChangeKind Kind { get; set; }

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Counts the elements the manifest already tracked for the phase; it is 0 for a phase that was
    /// never tracked.
    /// </summary>
    public int ExistingElementCount { get; set; }
}
