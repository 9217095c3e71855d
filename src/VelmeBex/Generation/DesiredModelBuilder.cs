/*
 * Reduces the form's data model to one fingerprint per generation phase, so a change can be traced
 * to the phases it affects. Build gathers, for each phase key, the slice of model inputs that
 * phase reads and its dependency keys. It hashes each slice's JSON with SHA-256 and returns
 * DesiredPhase entries in RevitFuncs.GenerationPhaseOrder order. The snapshot methods round-trip
 * the whole model as compact JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace VelmeBex.Generation;

/// <summary>One phase of the model the form asks for: a fingerprint of what the phase reads, and the phases it builds on.</summary>
public sealed class DesiredPhase
{
    public DesiredPhase(string phaseKey, string fingerprint, IReadOnlyList<string> dependencies)
    {
        PhaseKey = phaseKey;
        Fingerprint = fingerprint;
        Dependencies = dependencies;
    }

    public string PhaseKey { get; }

    public string Fingerprint { get; }

    public IReadOnlyList<string> Dependencies { get; }
}

/// <summary>
/// Turns the form's model into the desired phases of <see cref="RevitFuncs.GenerationPhaseOrder"/>. Each phase's
/// fingerprint covers the inputs its <c>Set…</c> method reads; its dependencies are the earlier phases that fill the
/// generator state it reads (grid lines, levels, roofs, shed faces, column and rafter locations, girts, purlins, wind posts).
/// </summary>
public sealed class DesiredModelBuilder
{
    /// <summary>
    /// Snapshots are written without indentation, and the same options read them back.
    /// </summary>
    private static readonly JsonSerializerOptions SnapshotOptions = new() { WriteIndented = false };

    public IReadOnlyList<DesiredPhase> Build(VelmeBexDataModel model)
    {
        var a = model.ArchiticturalInfo;
        var grids = new { X = Grids(model.XGrids), Y = Grids(model.YGrids) };
        // Roofs and views share this outline, so changing any value in it changes both of their
        // fingerprints.
        var roofOutline = new { a.IsGable, a.RoofPitch, a.OffsetX, a.OffsetY, a.WallCladdingType, a.VerminGap, a.OverhangToBack, a.OverhangToFront, grids };
        var portals = new { model.MainPortal, model.EndPortal };

        // Each entry pairs the phase's dependency keys with an anonymous object holding exactly
        // the inputs hashed for it. A value a phase's Set… method reads but that is left out here
        // cannot change that phase's fingerprint. Levels hash only the total Span: Y spacings of
        // 6000 and 6000, or 4000 and 8000, both give 12000.
        var phases = new Dictionary<string, (string[] Dependencies, object Inputs)>(StringComparer.Ordinal)
        {
            ["project"] = (Array.Empty<string>(), model.ProjectInfo),
            ["grids"] = (Array.Empty<string>(), new { a.OffsetX, a.OffsetY, a.GridMarkOffset, grids }),
            ["levels"] = (Array.Empty<string>(), new { a.GroundLevel, a.KneeHeight, a.RoofPitch, a.IsGable, Span = model.YGrids.Sum(x => x.Spacing) }),
            ["roofs"] = (new[] { "levels" }, new
            {
                roofOutline, a.RoofCladdingType, a.SkyLightType, a.GutterType,
                SkyLights = model.XGrids.Select(x => x.AddSkyLight)
            }),
            ["views"] = (new[] { "grids", "levels" }, roofOutline),
            ["walls"] = (new[] { "levels", "roofs" }, new
            {
                a.OffsetX, a.OffsetY, a.WallCladdingType, a.VerminGap, grids,
                Openings = model.OpeningAttachment.Select(o => new
                {
                    o.GridId, o.PerpendicularGrid1, o.Offset, o.OpeningFamily, o.OpeningType, o.FramingFamily, o.FramingType,
                    o.HeaderHeight, o.StudsQty, o.HeaderQty, o.HeaderOrientation, o.CustomOpeningType
                })
            }),
            ["foundation"] = (new[] { "grids", "levels" }, new { a.SlabType, a.SlabEdgeType }),
            ["columns"] = (new[] { "grids", "levels" }, new
            {
                a.EndWallPacking, a.SideWallPacking, a.VerminGap, a.RafterPacking, a.RoofPitch, a.OverhangToFront, a.IsGable, portals,
                model.Girts.GirtFamilyName, model.Girts.GirtFamilyType, model.Girts.IsOverSide, model.Girts.IsOverEnd,
                model.Connections
            }),
            ["rafters"] = (new[] { "grids", "levels", "columns" }, new
            {
                a.WallCladdingType, a.VerminGap, a.OverhangToBack, a.OverhangToFront, a.RoofPitch, a.IsGable, portals,
                model.Purlins.PurlinFamilyName, model.Purlins.PurlinFamilyType, model.Purlins.IsBetRafters,
                model.Connections.RafterToRafterMemberSpacing, model.Connections.IsRafterToKneeCorner
            }),
            ["purlins"] = (new[] { "grids", "levels", "columns", "rafters" }, new
            {
                model.Purlins, portals, a.IsGable, a.RoofPitch, a.KneeHeight, a.OverhangToBack, a.OverhangToFront
            }),
            ["girts"] = (new[] { "levels", "walls", "columns", "rafters" }, new { model.Girts, a.IsGable }),
            ["windposts"] = (new[] { "grids", "levels", "columns", "rafters", "girts" }, new
            {
                model.WindPost, a.IsGable, model.MainPortal.IsSingleColumn, model.Connections.IsUsingColumnNestedConnections
            }),
            ["bracing"] = (new[] { "grids", "levels", "columns", "rafters", "purlins", "girts", "windposts" }, new
            {
                model.Bracing, a.IsGable,
                X = model.XGrids.Select(x => new { x.AddWallBracing, x.AddRoofBracing }),
                Y = model.YGrids.Select(x => new { x.AddWallBracing, x.AddRoofBracing })
            }),
        };

        // The dictionary lookup throws KeyNotFoundException if the order names a missing key, and
        // entries whose keys are not in the order are never returned.
        return RevitFuncs.GenerationPhaseOrder
            .Select(key => new DesiredPhase(key, Fingerprint(phases[key].Inputs), phases[key].Dependencies))
            .ToList();
    }

    /// <summary>
    /// The snapshot holds the model's full state, unlike the fingerprints, which see only the
    /// slices listed above.
    /// </summary>
    public string SerializeSnapshot(VelmeBexDataModel model) => JsonSerializer.Serialize(model, SnapshotOptions);

    public VelmeBexDataModel DeserializeSnapshot(string snapshot) =>
        JsonSerializer.Deserialize<VelmeBexDataModel>(snapshot, SnapshotOptions);

    /// <summary>
    /// Sorting by Id and keeping only Id and Spacing means reordering the list, or changing another
    /// grid field, leaves this part of the hash unchanged.
    /// </summary>
    private static object Grids(IEnumerable<CB_Grid> grids) =>
        grids.OrderBy(x => x.Id).Select(x => new { x.Id, x.Spacing }).ToList();

    /// <summary>
    /// Anonymous objects serialize in declaration order, so the same inputs always give the same
    /// 64-character uppercase hex string. Reordering fields inside an entry changes its hash.
    /// </summary>
    private static string Fingerprint(object inputs) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(inputs))));
}
