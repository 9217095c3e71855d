using Autodesk.Revit.DB;
using VelmeBex.Generation;
using VelmeBex.Tracking;
using Xunit;

namespace VelmeBex.Tests;

public class GenerationTests
{
    /// <summary>
    /// Tangent of the 5° roof pitch; each millimetre run along the slope rises about 0.0875 mm.
    /// </summary>
    private static readonly double Tan5 = Math.Tan(5 * Math.PI / 180);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FirstRunBuildsTheShedWhereTheModelSaysAndTracksIt(bool gable)
    {
        var doc = ShedDocument.Create();
        var service = new IncrementalGenerationService(doc, null, null);
        var prepared = service.Plan(ShedDocument.Model(gable));
        Assert.True(prepared.Plan.IsFirstTrackedRun);
        Assert.Equal(RevitFuncs.GenerationPhaseOrder, prepared.Plan.Changes.Select(c => c.PhaseKey));
        Assert.All(prepared.Plan.Changes, c => Assert.Equal(GenerationChangeKind.Create, c.Kind));

        var result = service.Apply(prepared);

        // The gable rises over half the 8000 mm span, the mono over all of it: 4000 + 4000 ×
        // 0.0875 ≈ 4349.95, or 4000 + 8000 × 0.0875 ≈ 4699.9.
        double apex = 4000 + (gable ? 4000 : 8000) * Tan5;
        Assert.Equal(new[] { -150, 0, 4000, apex }, Of<Level>(doc).Select(l => l.Elevation * ShedDocument.Ft), Near);
        Assert.Equal("SHED", doc.ProjectInformation.Name);
        Assert.Equal(new[] { "1 x0", "2 x6000", "3 x12000", "A y8000", "B y4000", "C y0" }, Of<Grid>(doc).Select(g =>
        {
            var p = Mm(g.Curve.GetEndPoint(0));
            // A grid whose two end X values are equal runs along Y, so its X is the position to
            // report.
            return g.Curve.GetEndPoint(0).X == g.Curve.GetEndPoint(1).X ? $"{g.Name} x{p.X:0}" : $"{g.Name} y{p.Y:0}";
        }));

        // Roof sheets from the apex level down to the eave 70 mm (wall 50 + vermin gap 20) and 50 mm outside the walls.
        var roofEdges = Of<FootPrintRoof>(doc).Where(r => r.Name == "Roof Sheet").SelectMany(Edges).ToList();
        Assert.Equal(gable ? 2 : 1, Of<FootPrintRoof>(doc).Count(r => r.Name == "Roof Sheet"));
        // The sheet runs 120 mm (70 + 50) past the grid at the eave, so the gable low edge is 4120
        // × Tan5 below the apex. The mono also reaches 70 mm past its high side, so its run is 70
        // + 8000 + 120 = 8190.
        Assert.Equal(gable ? apex : apex + 70 * Tan5, roofEdges.Max(p => p.Z), 6);
        Assert.Equal(gable ? apex - 4120 * Tan5 : apex + 70 * Tan5 - 8190 * Tan5, roofEdges.Min(p => p.Z), 6);
        Assert.Equal(gable ? 2 : 1, Of<Autodesk.Revit.DB.Architecture.Gutter>(doc).Count());

        // Walls on the cladding centre line, the slab edges on the outer grids, the door in grid A's wall (north, y 8000).
        Assert.Equal(new[] { "-45,-45", "-45,8045", "12045,8045", "12045,-45" }, Of<Wall>(doc).Select(w => Xy(Start(w))));
        Assert.Equal(new[] { "0,0", "0,8000", "12000,8000", "12000,0" }, Of<SlabEdge>(doc).Select(e => Xy(Start(e))));
        var door = Assert.Single(Of<FamilyInstance>(doc), i => i.Category.Name == "Doors");
        Assert.Equal("3000,8000", Xy(Mm(((LocationPoint)door.Location).Point)));

        // Portal columns 100 mm packing plus half their 200 mm depth inside the side grids, less the vermin gap;
        // end columns half their 100 mm width plus 100 mm packing inside the end grids.
        Assert.Equal(new[] { "130,180", "130,7820", "6000,180", "6000,7820", "11870,180", "11870,7820" },
            Instances(doc, "200UB").Select(i => Xy(Mm(((LocationPoint)i.Location).Point))).OrderBy(s => double.Parse(s.Split(',')[0])).ThenBy(s => s));
        // Rafters on each frame, 20 mm clear of the columns' inner faces.
        var rafters = Instances(doc, "250UB").Select(r => ((LocationCurve)r.Location).Curve).ToList();
        Assert.Equal(gable ? 6 : 3, rafters.Count);
        // Of each rafter's end points, only those at y 300 are compared: the column centre at 180,
        // plus half its 200 mm depth, plus 20 mm clearance.
        Assert.Equal(new[] { "130,300", "6000,300", "11870,300" }, rafters.Select(c => Xy(Mm(c.GetEndPoint(1)))).Where(xy => xy.EndsWith(",300")).OrderBy(xy => double.Parse(xy.Split(',')[0])));

        // Purlins along the building; girts 200 mm up, 1000 mm above that, 300 mm under the knee and evenly between.
        Assert.All(Instances(doc, "Z150").Select(i => ((LocationCurve)i.Location).Curve), c => Assert.Equal(c.GetEndPoint(0).Z, c.GetEndPoint(1).Z, 9));
        // Girt segments in one row share a height, hence Distinct; y 80 picks out the south wall's
        // girts.
        var southGirts = Instances(doc, "C150").Select(Start).Where(p => Math.Abs(p.Y - 80) < 1e-6).Select(p => p.Z).Distinct();
        // (the mono shed's top row, under its apex, is above its low south wall)
        double top = (gable ? 4000 : apex) - 300, step = (top - 1200) / 3;
        Assert.Equal(new[] { 200, 1200, 1200 + step, 1200 + 2 * step, top }.Take(gable ? 5 : 4), southGirts.OrderBy(z => z), Near);

        // One wind post on the middle grid of each end wall, inside the end girts (x 80) by the girt depth and half its own.
        Assert.Equal(new[] { "280,4000", "11720,4000" }, Instances(doc, "100SHS").Select(i => Xy(Mm(((LocationPoint)i.Location).Point))));
        // Rod bracing: a cross in each wall of bay 1-2 and of span A-B, and in each roof side of bay 1-2.
        Assert.Equal(gable ? 12 : 10, Instances(doc, "M12").Count());

        Assert.True(result.Changed);
        var manifest = new RevitTrackingStore(doc).Load();
        // Every element created in the run is recorded in the manifest, so the phase counts add up
        // to CreatedCount.
        Assert.Equal(result.CreatedCount, manifest!.Phases.Sum(p => p.Elements.Count));
        Assert.Equal("grid/x/x2", manifest.Phases.Single(p => p.PhaseKey == "grids").Elements.Single(e => e.Role == "grids" && e.SourceKey.EndsWith("x2")).SourceKey);
        var restored = new DesiredModelBuilder().DeserializeSnapshot(manifest.SourceSnapshot!);
        // The stored snapshot keeps each grid's spacing through the round trip.
        Assert.Equal(new[] { "1:6000", "2:6000" }, restored.XGrids.Select(g => $"{g.Id}:{g.Spacing}"));
        Assert.Equal("span 1 (Grid 1-2)", restored.OpeningAttachment.Single().PerpendicularGrid1);
    }

    [Fact]
    public void SecondRunWithTheSameModelChangesNothing()
    {
        var (doc, service) = Generated();
        // Counts instances only, not types, to show the second run neither adds nor removes
        // elements.
        int count = new FilteredElementCollector(doc).WhereElementIsNotElementType().Count();

        var prepared = service.Plan(ShedDocument.Model(true));

        Assert.False(prepared.Plan.IsFirstTrackedRun);
        Assert.All(prepared.Plan.Changes, c => Assert.Equal(GenerationChangeKind.Unchanged, c.Kind));
        Assert.False(service.Apply(prepared).Changed);
        Assert.Equal(count, new FilteredElementCollector(doc).WhereElementIsNotElementType().Count());
    }

    [Fact]
    public void ChangedPurlinSpacingRebuildsThePurlinsAndWhatDependsOnThemOnly()
    {
        var (doc, service) = Generated();
        var columnsBefore = Instances(doc, "200UB").Select(c => c.UniqueId).ToList();
        int purlinsBefore = Instances(doc, "Z150").Count();
        var model = ShedDocument.Model(true);
        model.Purlins.PurlinSpacing = 600;

        var prepared = service.Plan(model);

        // Only purlins change; bracing depends on them and is replaced whole, while every other
        // phase stays Unchanged.
        Assert.Equal(new[] { "purlins:Update", "bracing:Replace" },
            prepared.Plan.Changes.Where(c => c.Kind != GenerationChangeKind.Unchanged).Select(c => $"{c.PhaseKey}:{c.Kind}"));
        var result = service.Apply(prepared);
        Assert.True(Instances(doc, "Z150").Count() > purlinsBefore);
        Assert.Equal(columnsBefore, Instances(doc, "200UB").Select(c => c.UniqueId));
        // Created minus deleted equals the purlins' net growth, so the replaced bracing creates as
        // many elements as it deletes.
        Assert.Equal(result.CreatedCount, result.DeletedCount + Instances(doc, "Z150").Count() - purlinsBefore);
        // Planning again right after Apply must find nothing left to do.
        Assert.All(service.Plan(model).Plan.Changes, c => Assert.Equal(GenerationChangeKind.Unchanged, c.Kind));
    }

    [Fact]
    public void DeletedOrMovedGeneratedElementsAreFoundAndRebuilt()
    {
        var (doc, service) = Generated();
        // The edit is committed in its own transaction so the service meets it as a change made
        // outside a generation run.
        UserEdit(doc, () =>
        {
            doc.Delete(Instances(doc, "200UB").First().Id);
            ElementTransformUtils.MoveElements(doc, new[] { Instances(doc, "100SHS").First().Id }, new XYZ(1, 0, 0));
        });

        var plan = service.Plan(ShedDocument.Model(true)).Plan;

        // A deleted element plans Missing and a moved one plans Replace; the walls, left alone,
        // stay Unchanged.
        Assert.Equal(GenerationChangeKind.Missing, plan.Changes.Single(c => c.PhaseKey == "columns").Kind);
        Assert.Equal(GenerationChangeKind.Replace, plan.Changes.Single(c => c.PhaseKey == "windposts").Kind);
        Assert.Equal(GenerationChangeKind.Unchanged, plan.Changes.Single(c => c.PhaseKey == "walls").Kind);

        service.Apply(service.Plan(ShedDocument.Model(true)));
        Assert.Equal(6, Instances(doc, "200UB").Count());
        Assert.All(service.Plan(ShedDocument.Model(true)).Plan.Changes, c => Assert.Equal(GenerationChangeKind.Unchanged, c.Kind));
    }

    [Fact]
    public void AModifiedElementPlansModifiedAndAFailedRunLeavesTheDocumentAsItWas()
    {
        var (doc, service) = Generated();
        UserEdit(doc, () => Instances(doc, "Z150").First().get_Parameter(BuiltInParameter.Z_JUSTIFICATION).Set(3));
        var prepared = service.Plan(ShedDocument.Model(true));
        Assert.Equal(new[] { "purlins:Modified", "bracing:Replace" },
            prepared.Plan.Changes.Where(c => c.Kind != GenerationChangeKind.Unchanged).Select(c => $"{c.PhaseKey}:{c.Kind}"));

        // All ids, types included, are taken before the failing run so that any element left
        // behind or removed would show up.
        var ids = new FilteredElementCollector(doc).Select(e => e.UniqueId).ToList();
        var broken = ShedDocument.Model(true);
        // The unknown slab type makes Apply throw; the ids matching afterwards shows the run left
        // no partial changes.
        broken.ArchiticturalInfo.SlabType = "No such slab";
        Assert.ThrowsAny<Exception>(() => service.Apply(service.Plan(broken)));
        Assert.Equal(ids, new FilteredElementCollector(doc).Select(e => e.UniqueId));
    }

    [Fact]
    public void AnOpeningOnAYGridOrAnEndWallStandsOnItsWallInItsSpan()
    {
        var model = ShedDocument.Model(true);
        // The opening on grid 1 names a type that is not loaded, so only two new doors are
        // expected.
        foreach (var (grid, span, offset) in new[] { ("C", "span 2 (Grid 2-3)", 1000), ("3", "span 2 (Grid B-C)", 500), ("1", "span 1 (Grid A-B)", 0) })
            model.OpeningAttachment.Add(new OpeningAttachment
            {
                GridId = grid, PerpendicularGrid1 = span, Offset = offset, OpeningFamily = "Roller Door", OpeningType = grid == "1" ? "No such door" : "3000x3000",
                HeaderHeight = 3200, StudsQty = "1", HeaderQty = "1", HeaderOrientation = "Horizontal"
            });
        var (doc, _) = Generated(model);

        // Grid C is the south wall (y 0); span B-C of grid 3's end wall runs from y 4000 (B) down to 0, the door 500 below B.
        Assert.Equal(new[] { "3000,8000", "12000,2000", "8500,0" },
            Of<FamilyInstance>(doc).Where(i => i.Category.Name == "Doors").Select(i => Xy(Mm(((LocationPoint)i.Location).Point))));
        // A door's head is at its height; an opening whose type is not loaded is left out.
        Assert.All(Of<FamilyInstance>(doc).Where(i => i.Category.Name == "Doors"), d => Assert.Equal(3000, d.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).AsDouble() * ShedDocument.Ft, 6));
    }

    [Fact]
    public void EachElevationViewIsMovedToItsOwnGrid()
    {
        var views = new List<ViewSheet>();

        Generated(seed: doc =>
        {
            Of<Level>(doc).Single(l => l.Name == "GL").Name = "GL - GROUND";
            // The template's elevations, each with a marker in it: "99" and "Z" stand for the last grid of each direction (3 and C here).
            views.AddRange(new[] { "10", "1", "2", "99", "B", "A", "Z" }.Select(id =>
            {
                // Numbered grids get views facing along X, lettered grids along Y.
                var view = new ViewSection(doc, "ELEVATION @ GRID " + id, new XYZ(0, 0, 0), char.IsDigit(id[0]) ? XYZ.BasisX : XYZ.BasisY);
                view.AddParameter("Series", "Output");
                var marker = new ViewSheet(doc, "marker " + id);
                marker.Put("host", view.Id);
                marker.Put("point", new XYZ(0, 0, 0));
                return marker;
            }));
        });

        // Each view's content moves to 150 mm short of its grid (150 mm past it for the end grids 3 and A); grid 10 is not in this shed.
        Assert.Equal(new[] { 0, -150, 5850, 12150, 3850, 8150, -150.0 },
            views.Select(m => Mm(((LocationPoint)m.Location).Point)).Select((p, i) => i < 4 ? p.X : p.Y), Near);
    }

    [Theory]
    [InlineData("Base Plate", new[] { "BP 200", "BP 200", "BP 250 D", "BP 250 D", "BP 250 D", "BP 250 D" })]
    [InlineData("Base Cleat", new string[0])]
    public void BasePlatesMatchTheirColumnsDepthAndWhetherThePortalHasDoubleColumns(string plateFamily, string[] placed)
    {
        var model = ShedDocument.Model(true);
        (model.EndPortal.ColumnFamily, model.EndPortal.ColumnType, model.EndPortal.IsSingleColumn) = ("UC Column", "250UC", false);
        model.Connections.BasePlateFamilyName = plateFamily;

        var (doc, _) = Generated(model, doc =>
        {
            // "BP 1250 D" and "BP 250" sit beside "BP 250 D", so the double 250 mm end columns
            // must pick the exact type name.
            foreach (var type in new[] { "BP 200", "BP 1250 D", "BP 250", "BP 250 D" })
                new FamilySymbol(Of<Family>(doc).Single(f => f.Name == "Base Plate"), type);
            var column = new FamilySymbol(new Family(doc, "UC Column", "Structural Columns"), "250UC");
            // b and d are 250 mm, given in internal feet.
            column.AddParameter("b", 250 / ShedDocument.Ft);
            column.AddParameter("d", 250 / ShedDocument.Ft);
        });

        // Single 200 mm main columns: one plate each; double 250 mm end columns: one double plate a pair; no cleats when none is loaded.
        Assert.Equal(placed, Of<FamilyInstance>(doc).Where(i => i.Category.Name == "Structural Connections").Select(i => i.Name).OrderBy(n => n));
    }

    [Theory]
    [InlineData("No such rafter", 0)]
    [InlineData("250UB without depth", 6)]
    public void AnEndRafterTypeNotLoadedOrWithoutDepthDoesNotAbortTheRun(string endRafterType, int rafters)
    {
        var model = ShedDocument.Model(true);
        // (no bracing chosen: its calculator needs the end columns, which a missing end rafter type leaves out)
        (model.EndPortal.RafterType, model.Bracing.BracingType) = (endRafterType, null);

        var (doc, _) = Generated(model, doc =>
            new FamilySymbol(Of<Family>(doc).Single(f => f.Name == "UB Rafter"), "250UB without depth").AddParameter("b", 125 / ShedDocument.Ft));

        Assert.Equal(rafters, Of<FamilyInstance>(doc).Count(i => i.Name.StartsWith("250UB")));
        Assert.NotEmpty(Instances(doc, "Z150"));
    }

    [Theory]
    [InlineData(true, false, true, new[] { 130, 130, 5937.5, 5937.5, 6062.5, 6062.5, 11870, 11870 })]
    [InlineData(true, true, false, new[] { 67.5, 67.5, 192.5, 192.5, 6000, 6000, 11807.5, 11807.5, 11932.5, 11932.5 })]
    [InlineData(false, true, false, new[] { 67.5, 192.5, 6000, 11807.5, 11932.5 })]
    public void MainRaftersArePlacedOnTheMainFramesWhateverTheEndRafters(bool gable, bool singleMain, bool singleEnd, double[] rafterX)
    {
        var model = ShedDocument.Model(gable);
        (model.MainPortal.IsSingleRafter, model.EndPortal.IsSingleRafter) = (singleMain, singleEnd);

        var (doc, _) = Generated(model);

        // Rafters on each roof sheet: main ones either side of grid 2 when double (half the 125 mm width off it), on it when single;
        // double end rafters 125 mm apart inside each end.
        Assert.Equal(rafterX, Instances(doc, "250UB").Select(r => Start(r).X).OrderBy(x => x), Near);
    }

    [Fact]
    public void TheModelRestoredFromTheDocumentPlansNoChangeWhenPurlinsSitOverTheRafters()
    {
        var model = ShedDocument.Model(true);
        // Purlins over the rafters rather than between them.
        model.Purlins.IsBetRafters = false;
        var (doc, service) = Generated(model);

        var restored = new DesiredModelBuilder().DeserializeSnapshot(new RevitTrackingStore(doc).Load()!.SourceSnapshot!);

        Assert.All(service.Plan(restored).Plan.Changes, c => Assert.Equal(GenerationChangeKind.Unchanged, c.Kind));
    }

    [Fact]
    public void RebuiltWallsAttachToTheRoofsInTheDocument()
    {
        var (doc, service) = Generated();
        UserEdit(doc, () => doc.Delete(Of<Wall>(doc).First().Id));

        Assert.Equal(GenerationChangeKind.Missing, service.Plan(ShedDocument.Model(true)).Plan.Changes.Single(c => c.PhaseKey == "walls").Kind);
        service.Apply(service.Plan(ShedDocument.Model(true)));

        // The end walls (west, east) reach up to both roof sheets.
        var sheets = Of<FootPrintRoof>(doc).Where(r => r.Name == "Roof Sheet").Select(r => r.Id).ToList();
        // The even-indexed walls are taken as the end walls, and every top attachment they have
        // must be one of the current roof sheets.
        Assert.All(Of<Wall>(doc).Where((w, i) => i % 2 == 0), w => Assert.Superset(sheets.ToHashSet(), w.GetAttachmentIds(AttachmentLocation.Top).ToHashSet()));
    }

    private static (Document, IncrementalGenerationService) Generated(VelmeBexDataModel? model = null, Action<Document>? seed = null)
    {
        var doc = ShedDocument.Create();
        // The seed runs before the service is built so that the template content is already in the
        // document.
        seed?.Invoke(doc);
        var service = new IncrementalGenerationService(doc, null, null);
        service.Apply(service.Plan(model ?? ShedDocument.Model(true)));
        return (doc, service);
    }

    private static void UserEdit(Document doc, Action edit)
    {
        using var transaction = new Transaction(doc, "user edits");
        transaction.Start();
        edit();
        transaction.Commit();
    }

    /// <summary>
    /// Differences under 1e-5 count as equal.
    /// </summary>
    private static readonly IEqualityComparer<double> Near = new NearComparer();

    private sealed class NearComparer : IEqualityComparer<double>
    {
        public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-5;
        /// <summary>
        /// A constant hash makes all values fall in one bucket, leaving Equals to decide; values
        /// within tolerance could otherwise hash apart.
        /// </summary>
        public int GetHashCode(double obj) => 0;
    }

    private static IEnumerable<T> Of<T>(Document doc) where T : Element =>
        new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>();

    private static IEnumerable<FamilyInstance> Instances(Document doc, string type) =>
        Of<FamilyInstance>(doc).Where(i => i.Name == type);

    private static XYZ Mm(XYZ p) => p * ShedDocument.Ft;

    private static XYZ Start(Element e) => Mm(((LocationCurve)e.Location).Curve.GetEndPoint(0));

    /// <summary>
    /// At most three decimals, so 5937.5 prints as "5937.5" and 6000 as "6000".
    /// </summary>
    private static string Xy(XYZ p) => $"{p.X:0.###},{p.Y:0.###}";

    private static IEnumerable<XYZ> Edges(Element e)
    {
        // Assumes each roof sheet yields exactly one solid; the first end point of every edge is
        // enough to find the highest and lowest Z.
        var solid = e.get_Geometry(new Options()).OfType<Solid>().Single();
        var edges = solid.Edges.ForwardIterator();
        while (edges.MoveNext())
            yield return Mm(((Edge)edges.Current).AsCurve().GetEndPoint(0));
    }
}
