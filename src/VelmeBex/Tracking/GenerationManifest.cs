using System;
using System.Collections.Generic;

namespace VelmeBex.Tracking;

/// <summary>What VelmeBex generated in a document: kept in the document itself by <see cref="RevitTrackingStore"/>.</summary>
public sealed class GenerationManifest
{
    public string GenerationId { get; set; } = Guid.NewGuid().ToString("D");

    public List<TrackedPhase> Phases { get; set; } = new();

    public string? LastRunId { get; set; }

    public DateTime? LastSuccessfulRunUtc { get; set; }

    /// <summary>The form's model of the last successful run (JSON), so the form can start from it again.</summary>
    public string? SourceSnapshot { get; set; }
}

public sealed class TrackedPhase
{
    public string PhaseKey { get; set; } = string.Empty;

    public string SourceFingerprint { get; set; } = string.Empty;

    public List<string> Dependencies { get; set; } = new();

    public List<TrackedElement> Elements { get; set; } = new();
}

public sealed class TrackedElement
{
    public string SourceKey { get; set; } = string.Empty;

    public string Role { get; set; } = string.Empty;

    public string UniqueId { get; set; } = string.Empty;

    /// <summary>The element's <see cref="ElementFingerprintService"/> text when it was generated.</summary>
    public string ObservedFingerprint { get; set; } = string.Empty;
}
