using Autodesk.Revit.DB;
using VelmeBex.BuildingVerticesCalculator;
using Xunit;
using static VelmeBex.Tests.TestShed;

namespace VelmeBex.Tests;

/// <summary>Member geometry of the test shed (see <see cref="TestShed"/>), checked against positions worked out by hand.</summary>
public class CalculatorTests
{
    /// <summary>
    /// Each coordinate must match to within 1e-6.
    /// </summary>
    static void At(XYZ p, double x, double y, double z)
    {
        Assert.Equal(x, p.X, 1e-6);
        Assert.Equal(y, p.Y, 1e-6);
        Assert.Equal(z, p.Z, 1e-6);
    }

    /// <summary>
    /// Gives n + 1 evenly spaced values, including both ends: Steps(0, 9, 3) is 0, 3, 6, 9.
    /// </summary>
    static IEnumerable<double> Steps(double from, double to, int n) => Enumerable.Range(0, n + 1).Select(i => from + i * (to - from) / n);

    /// <summary>
    /// Gable uses single main rafters and mono uses doubled ones, so the expected row count differs
    /// (3 against 4).
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RaftersRunOnTheRoofFromTheColumnsToTheRidge(bool gable)
    {
        // gable: single rafters; mono: the main rafter doubled either side of grid B (150 wide)
        var shed = new TestShed(gable, singleMainRafter: gable);
        // x, depth, and the low end: 20 mm vermin gap off the column's inner face (end 180+100, main 230+150)
        var expected = gable
            ? new[] { (130.0, 250.0, 300.0), (6000, 360, 400), (11870, 250, 300) }
            : new[] { (130.0, 250.0, 300.0), (5925, 360, 400), (6075, 360, 400), (11870, 250, 300) };

        Assert.Equal(expected.Length, shed.VerticalBeamLocation.Count);
        foreach (var (r, (x, depth, low)) in shed.VerticalBeamLocation.Zip(expected))
        {
            Assert.Equal(depth, r.Item3);
            if (gable)
            {
                // both halves stop short of the ridge by depth·sin(pitch) plus half the 20 mm rafter-to-rafter spacing
                double ridge = depth * S + 10;
                At(r.Item1.GetEndPoint(0), x, 4000 - ridge, shed.Roof(4000 - ridge));
                At(r.Item1.GetEndPoint(1), x, low, shed.Roof(low));
                At(r.Item2.GetEndPoint(0), x, 8000 - low, shed.Roof(8000 - low));
                At(r.Item2.GetEndPoint(1), x, 4000 + ridge, shed.Roof(4000 + ridge));
            }
            else
            {
                // mono: one line from the high north column (less depth·sin(pitch)) down to the south one
                double high = 8000 - low - depth * S;
                At(r.Item1.GetEndPoint(0), x, high, shed.Roof(high));
                At(r.Item1.GetEndPoint(1), x, low, shed.Roof(low));
                At(r.Item2.GetEndPoint(0), x, high, shed.Roof(high));
            }
        }
    }

    [Theory]
    [InlineData(true, 2, 0)]
    [InlineData(false, 2, 0)]
    [InlineData(true, 1, 0)]
    [InlineData(true, 2, 1500)]
    public void PurlinRowsKeepTheirSpacingsOnEachRoofSide(bool gable, int bays, double overhang)
    {
        // one bay: grid A 12000 wide; the overhang front and back alike
        var shed = new TestShed(gable, true, m =>
        {
            if (bays == 1) m.XGrids.RemoveAt(1);
            (m.XGrids[0].Spacing, m.ArchiticturalInfo.OverhangToFront, m.ArchiticturalInfo.OverhangToBack) = (12000 / bays, overhang, overhang);
        });
        var purlins = shed.Purlins();

        // from the eave purlin (200 up the slope from the wall face y 80) to the purlin 1000 down from the ridge (gable,
        // with the apex purlin 100 down) or 900 down from the north face y 7920 (mono), in equal steps of at most 1200 on the slope
        double eave = 80 + 200 * C;
        // Gable gives 4 stepped rows plus the apex row, 5 in all; mono gives 7 rows.
        var rows = gable ? Steps(eave, 4000 - 1000 * C, 3).Append(4000 - 100 * C) : Steps(eave, 7920 - 900 * C, 6);
        // edge purlins (60 wide) lie flat against the inside of the wall faces at the faces' roof height
        var edgeFaces = gable ? new[] { 80.0 } : new[] { 80.0, 7920 };
        // (gable) rafters run on past the walls by the overhang: an edge purlin against their ends too, and purlins over
        // the overhang in equal steps of at most 1200 on the slope (here one, halfway)
        var overhangs = overhang > 0 ? new[] { 80 - overhang / 2 } : new double[0];
        // With a 1500 overhang this face is at y -1420, and its edge purlin is centred 30 inside
        // it, at -1390.
        if (overhang > 0) edgeFaces = edgeFaces.Append(80 - overhang).ToArray();

        // gable: Top is the south half (y < 4000), Bottom its mirror over the ridge; mono: Bottom is the whole roof
        var sides = gable ? new[] { (RoofPlanLocation.Top, false), (RoofPlanLocation.Bottom, true) } : new[] { (RoofPlanLocation.Bottom, false) };
        Assert.Equal(sides.Length, purlins.Count);
        foreach (var (side, mirrored) in sides)
        {
            // Mirrors about the ridge line y 4000, the middle of the 8000 span.
            double Y(double y) => mirrored ? 8000 - y : y;
            var normal = rows.Select(y => (Y(y), shed.Roof(Y(y))));
            // Edge purlins are centred half their 60 mm width inside the face, e.g. 80 becomes 110
            // on the south side and 7920 becomes 7890 on the north.
            var edge = edgeFaces.Select(Y).Select(f => (f < 4000 ? f + 30 : f - 30, shed.Roof(f)));
            AssertRows(purlins[side][PurlinType.Normal], normal, bays);
            AssertRows(purlins[side][PurlinType.Edge], edge, bays);
            AssertRows(purlins[side][PurlinType.OverHang], overhangs.Select(Y).Select(y => (y, shed.Roof(y))), bays);
        }
    }

    // each row is one purlin per bay between the rafters (one bay: from end rafter to end rafter), ordered by y
    static void AssertRows(List<Line> lines, IEnumerable<(double y, double z)> rows, int bays)
    {
        var expected = rows.OrderBy(r => r.y).SelectMany(r => bays == 1 ? new[] { Line.CreateBound(new XYZ(180, r.y, r.z), new XYZ(11820, r.y, r.z)) } : Bays(r.y, r.z)).ToList();
        Assert.Equal(expected.Count, lines.Count);
        foreach (var (line, e) in lines.Zip(expected))
            for (int i = 0; i < 2; i++)
                At(line.GetEndPoint(i), e.GetEndPoint(i).X, e.GetEndPoint(i).Y, e.GetEndPoint(i).Z);
    }

    [Fact]
    public void PurlinBlockingSpansBetweenPurlinFacesDownToTheEdgePurlins()
    {
        var shed = new TestShed(true);
        // 3065 is the bay midpoint 130 + 5870 / 2; 8935 is 6000 + 5870 / 2.
        var blocking = new PurlinBlockingVertixCalculator(shed.VerticalColumnLocation, Knee, shed.Apex, 3000, true, shed.Purlins(), 60, 75)
            .GetPurlinBlockingVertixLines();

        // bays of 5870 between columns at x 130, 6000, 11870 get one station at 3065 / 8935; at each, the south side (Top)
        // then the north side: 5 normal purlin rows and the edge purlin give 5 pieces a side
        Assert.Equal(20, blocking.Count);
        // from the apex purlin (100 down the slope) to the next (1000 down), each shortened by half the 75 mm purlin width
        At(blocking[0].GetEndPoint(0), 3065, 4000 - 137.5 * C, shed.Apex - 137.5 * S);
        // 137.5 = 100 + 75 / 2 and 962.5 = 1000 - 75 / 2, measured down the slope from the ridge.
        At(blocking[0].GetEndPoint(1), 3065, 4000 - 962.5 * C, shed.Apex - 962.5 * S);
        // the last piece stops at the inner face of the flat edge purlin (y 80 + 60)
        At(blocking[4].GetEndPoint(1), 3065, 140, shed.Roof(80));
        At(blocking[5].GetEndPoint(0), 3065, 4000 + 137.5 * C, shed.Apex - 137.5 * S);
        At(blocking[9].GetEndPoint(1), 3065, 7860, shed.Roof(80));
        Assert.Equal(8935, blocking[10].GetEndPoint(0).X, 1e-6);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(false, true)]
    [InlineData(true, true)]
    public void GirtBlockingFillsTheWallsBetweenGirtsUpToTheEaves(bool gable, bool northGirtAtEaves)
    {
        var shed = new TestShed(gable);
        var northGirts = (gable ? new[] { 1000.0, 2500 } : new[] { 1000.0, 2500, 4000 }).Concat(northGirtAtEaves ? new[] { gable ? Knee : shed.Apex } : new double[0]);
        var (north, south) = new GirtBlockingVertixCalculator(shed.VerticalColumnLocation, Knee, shed.Apex, 2000, gable, 60)
            .GetGirtBlockingVertixLines(Girts(northGirts.ToArray(), new[] { 1000.0, 2500 }));

        // bays of 5870 split in 3: stations 130 + 1956.67·j and 6000 + 1956.67·j; mono: the high north wall goes up to
        // the apex level, the south one to the knee (gable: both to the knee); each piece is cut back by half the 60 mm
        // girt at a girt, the top one not, whether or not a girt lies at its top already
        double[] stations = { 130 + 5870 / 3.0, 130 + 2 * 5870 / 3.0, 6000 + 5870 / 3.0, 6000 + 2 * 5870 / 3.0 };
        // Each piece stops half the 60 mm girt short of a girt: 970 = 1000 - 30 and 1030 = 1000 +
        // 30.
        var southZ = new[] { (0.0, 970.0), (1030, 2470), (2530, Knee) };
        var northZ = gable ? southZ : new[] { (0.0, 970.0), (1030, 2470), (2530, 3970), (4030, shed.Apex) };
        AssertPieces(north, 7920, northZ);
        AssertPieces(south, 80, southZ);

        void AssertPieces(List<Line> lines, double y, (double, double)[] z)
        {
            var expected = stations.SelectMany(x => z.Select(p => (x, p.Item1, p.Item2))).ToList();
            Assert.Equal(expected.Count, lines.Count);
            foreach (var (line, (x, z0, z1)) in lines.Zip(expected))
            {
                At(line.GetEndPoint(0), x, y, z0);
                At(line.GetEndPoint(1), x, y, z1);
            }
        }
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, true)]
    [InlineData(true, false)]
    [InlineData(false, false)]
    public void WindPostsStandOnTheInnerGridLinesUpToTheRafters(bool single, bool endGridsOnly)
    {
        // gable shed with grids every 2000 across the span: posts on y 2000, 4000, 6000
        var shed = new TestShed(true, true, null, 2000, 2000, 2000, 2000);
        var girtsInfo = (Girts(new[] { 1000.0 }, new[] { 1000.0 }), 150.0, 60.0);
        var posts = new WindPostVertixCalculator(single, endGridsOnly, shed.VerticalColumnLocation, shed.VerticalBeamLocation,
            shed.HorizontalGridLines, shed.VerticalGridLines, 150, 100, girtsInfo, true).GetWindPostVertex();

        // 150 deep posts inside the 150 girts of the end walls (x 80 / 11920); at all grids also on grid B
        var xs = endGridsOnly ? new[] { 305.0, 11695 } : new[] { 305.0, 6000, 11695 };
        // double posts (100 wide) stand either side of the grid line
        var offsets = single ? new[] { 0.0 } : new[] { 50.0, -50 };
        var expected = new[] { 2000.0, 4000, 6000 }.SelectMany(g => offsets.Select(o => (g, g + o))).ToList();

        Assert.Equal(expected.Count, posts.Count);
        foreach (var ((vertices, elevation), (grid, y)) in posts.Zip(expected))
        {
            Assert.Equal(xs.Length, vertices.Count);
            foreach (var (p, x) in vertices.Zip(xs))
                At(p, x, y, 0);
            // up to the underside of the end rafter (250 deep, below the roof by 250/cos(pitch)); the middle row of
            // the layouts at all grids up to that of the main rafter (360 deep)
            double depth = grid == 4000 && !endGridsOnly ? 360 : 250;
            Assert.Equal(shed.Roof(y) - depth / C, elevation, 1e-6);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RoofBracingCrossesTheBracedBayInStepsAtPurlinsNearTheMiddleOfEachSide(bool gable)
    {
        // spans too long for one cross at 30-60° over the bay from x 130 to 6000: mono 12000, moved 180 south by the origin
        // offset so that its south column line lies at y 0; gable 24000
        var shed = new TestShed(gable, true, m => (m.XGrids[0].AddRoofBracing, m.ArchiticturalInfo.OffsetY) = (true, gable ? 0 : -180), gable ? 24000 : 12000);
        var lines = new BracingVertixCalculator(shed.VerticalGridLines, shed.VerticalColumnLocation, shed.HorizontalGridLines, Knee, shed.Apex, gable,
            shed.Model.XGrids.ToList(), shed.Model.YGrids.ToList(), new(), shed.VerticalBeamLocation, (Girts(new[] { 1000.0 }, new[] { 1000.0 }), 150, 60), shed.Purlins())
            .GetEastWestRoofBracingLines();

        // each side is split at the purlin nearest its middle: the eave purlin (200 up the slope from the wall face) and 5
        // of the 9 equal steps up to the purlin 1000 down from the ridge (gable) or 900 down from the north face (mono)
        double eave = 80 + 200 * C, split = eave + 5 * ((gable ? 12000 - 1000 * C : 11920 - 900 * C) - eave) / 9;
        // from the north column line to the south one (y 11820 / 180 before the move; gable through the ridge), on the roof
        var ys = gable ? new[] { 23820, 24000 - split, 12000, split, 180 } : new[] { 11640, split - 180, 0 };
        // The roof rises tan(pitch) per mm from the knee at the south column line. Mono adds 180
        // back to undo the origin offset.
        double Z(double y) => Knee + T * (gable ? Math.Min(y, 24000 - y) : y + 180);
        // Two diagonals per segment between successive ys: 8 lines for gable and 4 for mono.
        Assert.Equal(2 * (ys.Length - 1), lines.Count);
        for (int i = 0; i < ys.Length - 1; i++)
            foreach (var (l, x0, x1) in new[] { (lines[2 * i], 130.0, 6000.0), (lines[2 * i + 1], 6000, 130) })
            {
                At(l.GetEndPoint(0), x0, ys[i], Z(ys[i]));
                At(l.GetEndPoint(1), x1, ys[i + 1], Z(ys[i + 1]));
            }
    }

    [Fact]
    public void KneeAndApexConnectionsSitWhereTheEndRafterMeetsTheColumnFacesAndTheRidge()
    {
        var shed = new TestShed(true);
        var doc = new Document();
        // Levels take internal units, so the mm heights are converted first.
        Level L(string name, double mm) => new Level(doc, name, UnitUtils.ConvertToInternalUnits(mm, UnitTypeId.Millimeters));
        var con = new ConnectionVertixCalculator(shed.VerticalColumnLocation, shed.VerticalBeamLocation, shed.VerticalGridLines,
            (L("APEX", shed.Apex), L("KNEE", Knee), L("FFL", 0), L("GL", -150)));

        var xs = new[] { 130.0, 6000, 11870 };
        var south = con.GetSouthKneeLocations();
        var north = con.GetNorthKneeLocations();
        var apex = con.GetApexLocations();
        Assert.All(new[] { south, north, apex }, l => Assert.Equal(3, l.Count));
        for (int i = 0; i < 3; i++)
        {
            // on each column's outer face (y 80 / 7920) at the roof height there
            At(south[i], xs[i], 80, Knee + 80 * T);
            At(north[i], xs[i], 7920, Knee + 80 * T);
            At(apex[i], xs[i], 4000, shed.Apex);
        }
    }

    /// <summary>
    /// 3700 and 3750 lie 300 and 250 under the knee. From 1200, equal rows need 3 steps (833.3 and
    /// 850): 2 steps of 1250 or 1275 would exceed the 1200 limit. Precise rows stop at 3600 because
    /// the next row, 4800, is above the knee less the top spacing.
    /// </summary>
    [Theory]
    [InlineData(true, 300, new[] { 200.0, 1200, 2400, 3600 })]
    [InlineData(false, 300, new[] { 200.0, 1200, 1200 + 2500 / 3.0, 1200 + 5000 / 3.0, 3700 })]
    [InlineData(false, 250, new[] { 200.0, 1200, 2050, 2900, 3750 })]
    public void GirtsRunBetweenTheColumnsOfEachWallAtPreciseOrEqualSpacing(bool precise, double top, double[] rows)
    {
        // 200 up, 1000 to the second girt, then every 1200 (precise) or evenly up to 300 / 250 under the knee (equal)
        var shed = new TestShed(gable: true);
        var girts = new Girts { IsPrecise = precise, IsBetColumns = true, BottomSpacing = 200, Girt1_2_Spacing = 1000, GirtSpacing = 1200, TopSpacing = top };
        var faces = new[] { ShedFaceType.West, ShedFaceType.North, ShedFaceType.East, ShedFaceType.South }
            .Select(f => new ShedFace { shedFaceType = f, openingList = new List<OpeningInfo>() }).ToList();

        var lines = new GirtVertexCalculator(faces, girts, shed.VerticalColumnLocation, Knee, shed.Apex, 150, shed.VerticalBeamLocation, true, 65).GetGirtsLines();

        // north wall: on the columns' outer face (y 7920), one girt a bay between the column flanges, at every row
        var north = lines[ShedFaceType.North];
        static (double, double, double, double) Span(Line l) => (l.GetEndPoint(0).X, l.GetEndPoint(1).X, l.GetEndPoint(0).Y, l.GetEndPoint(0).Z);
        Assert.Equal(rows.SelectMany(z => Bays(7920, z)).Select(Span), north.Select(Span), new TupleNear());
        Assert.Equal(rows.Length * 2, lines[ShedFaceType.South].Count);
        // end walls: from column face to column face across the span, at x 130 - 50 and 11870 + 50; a girt whose top
        // (half its 65 depth up) is above the end rafter's underside (250 deep, below the roof by 250/cos) there stops at it
        static double Face(double z) => Math.Max(280, (z + 32.5 + 250 / C - Knee) / T);
        Assert.All(lines[ShedFaceType.West], l => { double z = l.GetEndPoint(0).Z; At(l.GetEndPoint(0), 80, Face(z), z); Assert.Equal(8000 - Face(z), l.GetEndPoint(1).Y, 1e-6); });
        // 11920 = 11870 + 50, the east wall's girt line.
        Assert.Equal(rows.Length, lines[ShedFaceType.East].Count(l => Math.Abs(l.GetEndPoint(0).X - 11920) < 1e-6));
    }

    sealed class TupleNear : IEqualityComparer<(double, double, double, double)>
    {
        public bool Equals((double, double, double, double) a, (double, double, double, double) b) =>
            new[] { a.Item1 - b.Item1, a.Item2 - b.Item2, a.Item3 - b.Item3, a.Item4 - b.Item4 }.All(d => Math.Abs(d) < 1e-6);
        /// <summary>
        /// A constant hash keeps near-equal tuples consistent with Equals, whose tolerance exact
        /// hashes would break.
        /// </summary>
        public int GetHashCode((double, double, double, double) obj) => 0;
    }
}
