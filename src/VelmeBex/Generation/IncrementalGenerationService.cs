/*
 * Plans and applies an incremental Revit generation that remembers which elements it created. Plan
 * loads the manifest, builds desired phases from a snapshot, and lets GenerationPlanner classify
 * them without changing the document. Apply walks RevitFuncs.GenerationPhaseOrder inside one
 * TransactionGroup. Changed phases delete their old tracked elements, rerun, and tag the newly
 * created elements. Unchanged phases keep their manifest entry and are replayed in a rolled-back
 * transaction when a later phase changes. The new manifest is saved last, and any exception rolls
 * back the whole group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VelmeBex.Tracking;

namespace VelmeBex.Generation;

public sealed class IncrementalGenerationService
{
    /// <summary>
    /// For these phases, old elements are not deleted before a rerun, and new elements are neither
    /// tagged nor tracked, so their TrackedPhase has no elements.
    /// </summary>
    private static readonly HashSet<string> AdoptedPhases =
        new(new[] { "project", "levels", "views" }, StringComparer.Ordinal);

    private readonly Document _document;
    private readonly UIDocument? _uiDocument;
    private readonly UIApplication? _application;
    private readonly RevitTrackingStore _store;
    private readonly DesiredModelBuilder _desiredBuilder;
    private readonly ElementFingerprintService _fingerprints;

    public IncrementalGenerationService(
        Document document, UIDocument? uiDocument, UIApplication? application)
    {
        _document = document;
        _uiDocument = uiDocument;
        _application = application;
        _store = new RevitTrackingStore(document);
        _desiredBuilder = new DesiredModelBuilder();
        _fingerprints = new ElementFingerprintService();
    }

    public PreparedGeneration Plan(VelmeBexDataModel snapshot)
    {
        // A null manifest makes every phase Create in the planner.
        var manifest = _store.Load();
        var desired = _desiredBuilder.Build(snapshot);
        var plan = new GenerationPlanner(_store).Plan(desired, manifest);
        return new PreparedGeneration(snapshot, manifest, plan);
    }

    public GenerationResult Apply(PreparedGeneration prepared)
    {
        // With nothing to do, no transaction is opened.
        if (!prepared.Plan.HasChanges)
            return new GenerationResult(false, 0, 0);

        // A first run starts from a fresh manifest, whose GenerationId is used to tag the new
        // elements.
        var manifest = prepared.Manifest ?? new GenerationManifest();
        // This runs before any transaction, so an element checked out by another user aborts the
        // run with the document untouched.
        ValidateEditability(manifest, prepared.Plan);

        var manifestByPhase = manifest.Phases.ToDictionary(
            x => x.PhaseKey, StringComparer.Ordinal);
        var desiredByPhase = prepared.Plan.DesiredPhases.ToDictionary(
            x => x.PhaseKey, StringComparer.Ordinal);
        var changed = new HashSet<string>(
            prepared.Plan.Changes.Where(x => x.Kind != GenerationChangeKind.Unchanged)
                                 .Select(x => x.PhaseKey),
            StringComparer.Ordinal);
        var currentPhases = new List<TrackedPhase>();
        var createdCount = 0;
        var deletedCount = 0;
        // The phases change the model (RafterPacking); keep it as the plan was made from it.
        var sourceSnapshot = _desiredBuilder.SerializeSnapshot(prepared.Snapshot);
        var generator = new RevitFuncs(
            _document, _uiDocument!, _application!, prepared.Snapshot);
        // Finds the index in GenerationPhaseOrder of the last changed phase, or -1 when none
        // match. For example, if it is 3, unchanged phases at indexes 0 to 2 (except project) are
        // replayed, while later ones are not.
        var lastChangedIndex = RevitFuncs.GenerationPhaseOrder
            .Select((phase, index) => new { phase, index })
            .Where(x => changed.Contains(x.phase))
            .Select(x => x.index)
            .DefaultIfEmpty(-1)
            .Max();

        using var group = new TransactionGroup(_document, "VelmeBex incremental generation");
        group.Start();
        try
        {
            // The loop follows GenerationPhaseOrder, not the order of the plan's changes.
            for (var phaseIndex = 0; phaseIndex < RevitFuncs.GenerationPhaseOrder.Length; phaseIndex++)
            {
                var phaseKey = RevitFuncs.GenerationPhaseOrder[phaseIndex];
                if (!changed.Contains(phaseKey))
                {
                    // Carrying the old entry over keeps its elements tracked in the saved
                    // manifest.
                    if (manifestByPhase.TryGetValue(phaseKey, out var existingPhase))
                        currentPhases.Add(existingPhase);

                    // Generator code paths are intentionally shared, but some
                    // recursively discover or create nested elements. Run a
                    // dependency phase inside a rolled-back transaction to
                    // route execution down its required unchanged branch
                    // without changing the document.
                    if (phaseIndex < lastChangedIndex && phaseKey != "project")
                        PrepareGeneratorContext(generator, phaseKey, existingPhase);
                    continue;
                }

                // A changed phase missing from the desired set throws here, and the catch below
                // rolls back the group.
                var desired = desiredByPhase[phaseKey];
                using var transaction = new Transaction(_document, $"VelmeBex: {phaseKey}");
                transaction.Start();

                if (!AdoptedPhases.Contains(phaseKey)
                    && manifestByPhase.TryGetValue(phaseKey, out var oldPhase))
                {
                    // Old elements are deleted in the same transaction as the rerun, so removal
                    // and recreation commit together; the before-set below is taken after the
                    // deletion.
                    deletedCount += DeleteTrackedElements(oldPhase.Elements);
                }

                // Elements pre-existing in the document are never claimed.
                // Only newly-created elements become VelmeBex-owned.
                var before = GetElementKeys();
                generator.RunPhase(phaseKey);
                // Regenerates so the new elements are settled before they are collected and
                // fingerprinted.
                _document.Regenerate();

                var tracked = new TrackedPhase
                {
                    PhaseKey = phaseKey,
                    SourceFingerprint = desired.Fingerprint,
                    Dependencies = desired.Dependencies.ToList()
                };

                if (!AdoptedPhases.Contains(phaseKey))
                {
                    // Collects every non-type element whose UniqueId was absent before the phase
                    // ran. Sorting by category name (null first) and then by UniqueId fixes each
                    // element's index, which GetSourceKey uses.
                    var created = new FilteredElementCollector(_document)
                        .WhereElementIsNotElementType()
                        .Where(x => !before.Contains(x.UniqueId))
                        .OrderBy(x => x.Category?.Name)
                        .ThenBy(x => x.UniqueId)
                        .ToList();

                    for (var index = 0; index < created.Count; index++)
                    {
                        var element = created[index];
                        var role = GetRole(element);
                        var sourceKey = GetSourceKey(
                            prepared.Snapshot, phaseKey, element, role, index);

                        // Writes the generation id, source key, role and run id onto the element.
                        _store.Tag(
                            element,
                            manifest.GenerationId,
                            sourceKey,
                            role,
                            prepared.Plan.RunId);

                        tracked.Elements.Add(new TrackedElement
                        {
                            SourceKey = sourceKey,
                            Role = role,
                            UniqueId = element.UniqueId,
                            ObservedFingerprint = _fingerprints.Compute(element)
                        });
                    }

                    // Only tracked elements are counted, so adopted phases add nothing.
                    createdCount += created.Count;
                }

                currentPhases.Add(tracked);
                // Each phase commits separately, but the group can still roll all of them back.
                transaction.Commit();
            }

            // The manifest is updated only after every phase succeeded. Phases are replaced by
            // currentPhases, so only keys in GenerationPhaseOrder remain.
            manifest.LastRunId = prepared.Plan.RunId;
            manifest.LastSuccessfulRunUtc = DateTime.UtcNow;
            manifest.SourceSnapshot = sourceSnapshot;
            manifest.Phases = currentPhases;
            using (var transaction = new Transaction(_document, "VelmeBex: save tracking manifest"))
            {
                transaction.Start();
                _store.Save(manifest);
                transaction.Commit();
            }

            // Assimilate merges the phase transactions into a single undoable entry.
            group.Assimilate();
        }
        catch
        {
            // The rollback undoes every committed phase, and the original exception is rethrown.
            group.RollBack();
            throw;
        }

        return new GenerationResult(true, createdCount, deletedCount);
    }

    /// <summary>
    /// Runs a phase only for its effect on the generator's in-memory state, then rolls back so the
    /// document is unchanged. It first deletes the phase's tracked elements (except for adopted
    /// phases), as a real apply does, so the rerun follows the same path.
    /// </summary>
    private void PrepareGeneratorContext(
        RevitFuncs generator,
        string phaseKey,
        TrackedPhase? trackedPhase)
    {
        using var transaction = new Transaction(
            _document, $"VelmeBex: prepare {phaseKey}");
        transaction.Start();
        if (!AdoptedPhases.Contains(phaseKey) && trackedPhase is not null)
            DeleteTrackedElements(trackedPhase.Elements);
        generator.RunPhase(phaseKey);
        _document.Regenerate();
        transaction.RollBack();
    }

    /// <summary>
    /// Resolves each tracked element, skipping unresolved, invalid or repeated ids. The batch path
    /// returns the count from Delete, which includes cascaded dependents, while the fallback counts
    /// only ids deleted directly. For example, two ids where one carries a dependent give 3 in the
    /// batch path and at most 2 in the fallback.
    /// </summary>
    private int DeleteTrackedElements(IEnumerable<TrackedElement> trackedElements)
    {
        var ids = new List<ElementId>();
        foreach (var tracked in trackedElements)
        {
            var element = _store.Resolve(tracked);
            if (element is null || !element.IsValidObject)
                continue;

            var id = element.Id;
            if (id == ElementId.InvalidElementId || ids.Contains(id))
                continue;
            ids.Add(id);
        }

        if (ids.Count == 0)
            return 0;

        try
        {
            return _document.Delete(ids).Count;
        }
        catch (Autodesk.Revit.Exceptions.ArgumentException)
        {
            // A stale tracked element may still resolve through its unique
            // id but fail batch validation. Delete the remaining elements
            // individually while preserving already-cascaded dependents.
            var deleted = 0;
            // Records ids already removed as dependents so they are skipped rather than deleted
            // again.
            var cascaded = new HashSet<ElementId>();
            foreach (var id in ids)
            {
                if (cascaded.Contains(id))
                    continue;

                // An id can also vanish through an earlier deletion that was not reported as a
                // dependent, so it is checked again.
                var element = _document.GetElement(id);
                if (element is null || !element.IsValidObject)
                    continue;

                try
                {
                    foreach (var dependentId in _document.Delete(id))
                        cascaded.Add(dependentId);
                    deleted++;
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                }
            }

            return deleted;
        }
    }

    /// <summary>
    /// Applies only to workshared documents. It checks the manifest storage element and the
    /// resolvable tracked elements of changed phases, and throws if any of them is owned by another
    /// user. Elements that no longer resolve are skipped.
    /// </summary>
    private void ValidateEditability(
        GenerationManifest manifest, GenerationPlan plan)
    {
        if (!_document.IsWorkshared)
            return;

        var ids = new List<ElementId>();
        var existingManifest = _store.FindManifestStorage();
        if (existingManifest is not null)
            ids.Add(existingManifest.Id);

        var changed = new HashSet<string>(
            plan.Changes
                .Where(x => x.Kind != GenerationChangeKind.Unchanged)
                .Select(x => x.PhaseKey),
            StringComparer.Ordinal);

        ids.AddRange(manifest.Phases
            .Where(x => changed.Contains(x.PhaseKey))
            .SelectMany(x => x.Elements)
            .Select(_store.Resolve)
            .Where(x => x is not null)
            .Select(x => x!.Id));

        var locked = ids.FirstOrDefault(id =>
            WorksharingUtils.GetCheckoutStatus(_document, id)
            == CheckoutStatus.OwnedByOtherUser);
        if (locked is not null)
        {
            throw new InvalidOperationException(
                "A VelmeBex-owned element is checked out by another user. " +
                "No changes were made.");
        }
    }

    /// <summary>
    /// Collects the UniqueId of every non-type element; Apply compares against this set to find
    /// what a phase created.
    /// </summary>
    private HashSet<string> GetElementKeys()
    {
        return new HashSet<string>(
            new FilteredElementCollector(_document)
                .WhereElementIsNotElementType()
                .Select(x => x.UniqueId),
            StringComparer.Ordinal);
    }

    /// <summary>
    /// For example, category "Structural Framing" becomes "structural-framing"; an element without
    /// a category uses its type name, lower-cased.
    /// </summary>
    private static string GetRole(Element element)
    {
        return (element.Category?.Name ?? element.GetType().Name)
            .Trim()
            .ToLowerInvariant()
            .Replace(' ', '-');
    }

    /// <summary>
    /// Grids whose name matches an X grid, then a Y grid, get keys built from that grid's SourceId.
    /// Every other element gets phase/role/index padded to four digits, e.g. phase "framing", role
    /// "structural-framing", index 7 gives "framing/structural-framing/0007". The index counts
    /// position in the phase's whole created list, not within the role.
    /// </summary>
    private static string GetSourceKey(
        VelmeBexDataModel model,
        string phaseKey,
        Element element,
        string role,
        int index)
    {
        if (element is Grid grid)
        {
            var xGrid = model.XGrids.FirstOrDefault(item => item.Id == grid.Name);
            if (xGrid is not null)
                return "grid/x/" + xGrid.SourceId;

            var yGrid = model.YGrids.FirstOrDefault(item => item.Id == grid.Name);
            if (yGrid is not null)
                return "grid/y/" + yGrid.SourceId;
        }

        return $"{phaseKey}/{role}/{index:D4}";
    }
}
