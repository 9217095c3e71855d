/*
 * Classifies each desired phase against the tracked manifest without touching the document. With
 * no manifest, every phase becomes Create. Otherwise phases are walked in the given order, and any
 * phase not classified Unchanged is recorded as dirty. A later phase that depends on a dirty one
 * then becomes Replace. Because only already-visited phases can be dirty, the input must list
 * dependencies before their dependants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelmeBex.Tracking;

namespace VelmeBex.Generation;

public sealed class GenerationPlanner
{
    private readonly RevitTrackingStore _store;
    private readonly ElementFingerprintService _fingerprints;

    public GenerationPlanner(RevitTrackingStore store)
    {
        _store = store;
        _fingerprints = new ElementFingerprintService();
    }

    public GenerationPlan Plan(
        IReadOnlyList<DesiredPhase> desiredPhases,
        GenerationManifest? manifest)
    {
        var plan = new GenerationPlan
        {
            RunId = System.Guid.NewGuid().ToString("D"),
            IsFirstTrackedRun = manifest is null,
            DesiredPhases = desiredPhases.ToList()
        };

        if (manifest is null)
        {
            plan.Changes.AddRange(desiredPhases.Select(phase => new GenerationChange
            {
                PhaseKey = phase.PhaseKey,
                Kind = GenerationChangeKind.Create,
                Description = "No tracked generation exists; create and begin tracking."
            }));
            return plan;
        }

        _store.ScanTaggedElements(manifest.GenerationId);
        // ToDictionary throws if the manifest holds two phases with the same key.
        var durablePhases = manifest.Phases.ToDictionary(
            x => x.PhaseKey, StringComparer.Ordinal);
        var dirty = new HashSet<string>(StringComparer.Ordinal);

        foreach (var desired in desiredPhases)
        {
            // Only phases earlier in the list can be in dirty, so a dependency listed later is
            // never seen as changed.
            var dependencyChanged = desired.Dependencies.Any(dirty.Contains);
            // An untracked phase becomes Create with a count of 0 and is marked dirty, so its
            // dependants are replaced.
            if (!durablePhases.TryGetValue(desired.PhaseKey, out var durable))
            {
                AddDirty(plan, dirty, desired, GenerationChangeKind.Create,
                    "This generation phase was not previously tracked.", 0);
                continue;
            }

            // A dependency change wins before the phase's own elements are examined.
            if (dependencyChanged)
            {
                AddDirty(plan, dirty, desired, GenerationChangeKind.Replace,
                    "A dependency changed.", durable.Elements.Count);
                continue;
            }

            // Every tracked element is resolved and fingerprinted; there is no early exit.
            var hasMissingElement = false;
            var hasModifiedElement = false;
            foreach (var tracked in durable.Elements)
            {
                var element = _store.Resolve(tracked);
                if (element is null)
                    hasMissingElement = true;
                else if (!string.Equals(
                             _fingerprints.Compute(element),
                             tracked.ObservedFingerprint,
                             System.StringComparison.Ordinal))
                    hasModifiedElement = true;
            }

            // Precedence is Missing, then Update (source fingerprint differs), then Modified
            // (element fingerprint differs from the recorded one). For example, a phase with one
            // deleted element and changed source data is reported as Missing.
            if (hasMissingElement)
            {
                AddDirty(plan, dirty, desired, GenerationChangeKind.Missing,
                    "One or more generated elements were deleted and will be recreated.",
                    durable.Elements.Count);
            }
            else if (!string.Equals(desired.Fingerprint, durable.SourceFingerprint,
                                    System.StringComparison.Ordinal))
            {
                AddDirty(plan, dirty, desired, GenerationChangeKind.Update,
                    "Source data changed.", durable.Elements.Count);
            }
            else if (hasModifiedElement)
            {
                AddDirty(plan, dirty, desired, GenerationChangeKind.Modified,
                    "Generated elements were manually modified and will be overwritten.",
                    durable.Elements.Count);
            }
            else
            {
                // Unchanged phases are not added to dirty, so their dependants can also stay
                // Unchanged.
                plan.Changes.Add(new GenerationChange
                {
                    PhaseKey = desired.PhaseKey,
                    Kind = GenerationChangeKind.Unchanged,
                    Description = "No changes detected.",
                    ExistingElementCount = durable.Elements.Count
                });
            }
        }

        return plan;
    }

    /// <summary>
    /// Every non-Unchanged classification goes through here, which keeps dirty and plan.Changes in
    /// step.
    /// </summary>
    private static void AddDirty(
        GenerationPlan plan, ISet<string> dirty, DesiredPhase desired,
        GenerationChangeKind kind, string description, int count)
    {
        dirty.Add(desired.PhaseKey);
        plan.Changes.Add(new GenerationChange
        {
            PhaseKey = desired.PhaseKey,
            Kind = kind,
            Description = description,
            ExistingElementCount = count
        });
    }
}
