using Autodesk.Revit.DB;
using VelmeBex;
using VelmeBex.BuildingVerticesCalculator;

namespace VelmeBex.Tests;

/// <summary>
/// A small shed built the way RevitFuncs builds the calculators' inputs (CreateNewGrids, SetColumns, RvtRafterCreator):
/// bays A, B of 6000 mm by an 8000 mm span, 5° pitch, knee 4000 mm. Single columns 300x150 (main) and 200x100 (end),
/// rafters 360x150 (main) and 250x100 (end), side/end wall packing 100, vermin gap 20, so every column's outer face is
/// at y 80 / 7920 and the end columns stand at x 130 / 11870. Purlins 75 wide (edge purlins 60) sit between the rafters.
/// A test may edit the model (bays, overhangs, origin offset) before the shed is built from it.
/// </summary>
internal sealed class TestShed
{
    public const double Knee = 4000;
    /// <summary>
    /// Sine, cosine and tangent of the 5° pitch; tan 5° ≈ 0.0875, so a 4000 run rises about 350.
    /// </summary>
    public static readonly double S = Math.Sin(5 * Math.PI / 180), C = Math.Cos(5 * Math.PI / 180), T = Math.Tan(5 * Math.PI / 180);

    public readonly bool Gable;
    public readonly double Apex;
    public readonly VelmeBexDataModel Model = new VelmeBexDataModel();
    public readonly List<Tuple<XYZ, XYZ, string>> VerticalGridLines = new();
    public List<Tuple<XYZ, XYZ, string>> HorizontalGridLines = new();
    public readonly List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new();
    public readonly List<Tuple<Line, Line, double, double>> VerticalBeamLocation;

    public TestShed(bool gable, bool singleMainRafter = true, Action<VelmeBexDataModel> edit = null, params double[] ySpacings)
    {
        Gable = gable;
        var arch = Model.ArchiticturalInfo;
        (arch.IsGable, arch.KneeHeight, arch.RoofPitch, arch.SideWallPacking, arch.EndWallPacking, arch.VerminGap) = (gable, Knee, 5, 100, 100, 20);
        (Model.MainPortal.IsSingleRafter, Model.EndPortal.IsSingleRafter, Model.Connections.RafterToRafterMemberSpacing) = (singleMainRafter, true, 20);
        var p = Model.Purlins;
        (p.IsBetRafters, p.ApexSpacing, p.TopSpacing, p.BottomSpacing, p.PurlinSpacing, p.PurlinBlockingSpacing) = (true, 100, 900, 200, 1200, 3000);
        Model.XGrids.Add(new VelmeBex.Core.Grid("A") { Spacing = 6000 });
        Model.XGrids.Add(new VelmeBex.Core.Grid("B") { Spacing = 6000 });
        // With no ySpacings there is one 8000 span; Y grids are numbered from "1".
        foreach (var (s, i) in (ySpacings.Length == 0 ? new[] { 8000.0 } : ySpacings).Select((s, i) => (s, i)))
            Model.YGrids.Add(new VelmeBex.Core.Grid((i + 1).ToString()) { Spacing = s });
        // The edit runs before the span, apex, grids and columns are derived, so changed spacings
        // and offsets reach all of them.
        edit?.Invoke(Model);
        // RevitFuncs.GetApexHeight
        double span = Model.YGrids.Sum(g => g.Spacing);
        // A gable rises over half the span and a mono roof over all of it: with an 8000 span the
        // apex is ≈ 4350 or ≈ 4700.
        Apex = Knee + (gable ? span / 2 : span) * T;

        // CreateNewGrids (x offset 0): vertical grids run north (Item1) to south (Item2); horizontal ones west to east, by Y
        double x = 0, y0 = arch.OffsetY;
        // Append(null) adds a closing grid "C" with no spacing after the last bay, giving x 0,
        // 6000 and 12000.
        foreach (var g in Model.XGrids.OrderBy(g => g.Id).Append(null))
        {
            VerticalGridLines.Add(Tuple.Create(new XYZ(x, span + y0, 0), new XYZ(x, y0, 0), g?.Id ?? "C"));
            x += g?.Spacing ?? 0;
        }
        double y = span + y0;
        // Y grids are laid from the north edge southwards; the closing line "0" falls at y0.
        foreach (var g in Model.YGrids.OrderBy(g => g.Id).Append(null))
        {
            HorizontalGridLines.Add(Tuple.Create(new XYZ(0, y, 0), new XYZ(x, y, 0), g?.Id ?? "0"));
            y -= g?.Spacing ?? 0;
        }
        // The calculators take the horizontal grids from south to north.
        HorizontalGridLines = HorizontalGridLines.OrderBy(h => h.Item1.Y).ToList();

        // SetColumns, single columns: main ones on the inner grids, then the end ones inset by half their width + packing - gap
        for (int i = 1; i < VerticalGridLines.Count - 1; i++)
            VerticalColumnLocation.Add(Column(VerticalGridLines[i], 0, 300, 150));
        // The end-column inset is half the width 50 + packing 100 - gap 20 = 130, so x 130 and
        // 11870.
        VerticalColumnLocation.Insert(0, Column(VerticalGridLines[0], 50 + 100 - 20, 200, 100));
        VerticalColumnLocation.Add(Column(VerticalGridLines.Last(), -(50 + 100 - 20), 200, 100));

        // RvtRafterCreator: purlins between rafters leave no rafter packing; knee level, then apex level
        arch.RafterPacking = 0;
        VerticalBeamLocation = new RafterVertixCalculator(Model, VerticalGridLines, VerticalColumnLocation, 360, 150, 250, 100, Knee, Apex).GetRafterLines();
    }

    /// <summary>
    /// The centre line sits depth/2 + 80 inside each grid end, so the outer face is always at y 80
    /// / 7920; a 300 deep column is centred at 230 / 7770.
    /// </summary>
    static Tuple<XYZ, XYZ, double, double> Column(Tuple<XYZ, XYZ, string> grid, double dx, double depth, double width) =>
        Tuple.Create(new XYZ(grid.Item1.X + dx, grid.Item1.Y - depth / 2 - 100 + 20, 0), new XYZ(grid.Item2.X + dx, grid.Item2.Y + depth / 2 + 100 - 20, 0), depth, width);

    /// <summary>Top of the roof (top of rafters and purlins) over y: through the knee at the grid lines y 0 / 8000.</summary>
    public double Roof(double y) => Knee + T * (Gable ? Math.Min(y, 8000 - y) : y);

    /// <summary>SetPurlins: apex level, knee level, purlin 75 and edge purlin 60 wide, main and end rafter widths, back and front overhang.</summary>
    public Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> Purlins() =>
        new PurlinVertixCalculator(Model.Purlins, VerticalGridLines, VerticalColumnLocation, VerticalBeamLocation, HorizontalGridLines,
            Apex, Knee, Gable, 5, 75, 60, 150, 100, Model.ArchiticturalInfo.OverhangToBack, Model.ArchiticturalInfo.OverhangToFront).GetPurlinsLinesDict();

    /// <summary>Girt lines as GirtVertexCalculator gives them (girts between columns): side walls per bay on the column faces, end walls at x 80 / 11920.</summary>
    public static Dictionary<ShedFaceType, List<Line>> Girts(double[] northZ, double[] southZ) => new()
    {
        [ShedFaceType.North] = northZ.SelectMany(z => Bays(7920, z)).ToList(),
        [ShedFaceType.South] = southZ.SelectMany(z => Bays(80, z)).ToList(),
        [ShedFaceType.West] = southZ.Select(z => Line.CreateBound(new XYZ(80, 280, z), new XYZ(80, 7720, z))).ToList(),
        [ShedFaceType.East] = southZ.Select(z => Line.CreateBound(new XYZ(11920, 280, z), new XYZ(11920, 7720, z))).ToList(),
    };

    /// <summary>A member in each bay between the rafters / column flanges: x 180-5925 and 6075-11820.</summary>
    public static IEnumerable<Line> Bays(double y, double z) =>
        new[] { Line.CreateBound(new XYZ(180, y, z), new XYZ(5925, y, z)), Line.CreateBound(new XYZ(6075, y, z), new XYZ(11820, y, z)) };
}
