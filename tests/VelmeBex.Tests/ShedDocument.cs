/*
 * Builds a seeded Revit document and a matching form model for generator tests. Create registers
 * levels, system types and family symbols, converting each size from mm to feet. Model fills the
 * form with family and type names that match what Create registered, so a lookup by name finds
 * them in the document. The two methods share no state, so a caller pairs their results itself,
 * and the gable flag is the only input Model takes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using CB_Grid = VelmeBex.Core.Grid;

namespace VelmeBex.Tests;

/// <summary>
/// A stand-in document seeded like the company template (levels, system types, profiles and the structural families
/// the generator looks up), and the form's model of a shed on it: grids 1-2-3 at 6000 mm by A-B at 8000 mm, 5° pitch,
/// knee 4000 mm. Sizes are in mm; family parameters are stored in feet, as Revit keeps them.
/// </summary>
internal static class ShedDocument
{
    /// <summary>
    /// Millimetres per foot; dividing by it gives feet, e.g. 3000 / 304.8 ≈ 9.84 ft.
    /// </summary>
    public const double Ft = 304.8;

    public static Document Create()
    {
        var doc = new Document();
        // Level elevations are listed in mm and converted, so GL at -150 mm becomes about -0.49
        // ft.
        foreach (var (name, mm) in new[] { ("GL", -150.0), ("FFL", 0.0), ("KNEE", 3000.0), ("APEX", 3500.0) })
            new Level(doc, name, mm / Ft);
        new WallType(doc, "Basic Wall", "Cladding 50", 50 / Ft);
        new RoofType(doc, "Basic Roof", "Roof Sheet");
        new RoofType(doc, "Basic Roof", "Skylight Sheet");
        new GutterType(doc, "Gutter", "Quad Gutter");
        new FloorType(doc, "Foundation Slab", "Slab 100", "Structural Foundations");
        new SlabEdgeType(doc, "Slab Edge", "Thickening 300");
        new FasciaType(doc, "Fascia", "Flashing Apex Base");
        new FasciaType(doc, "Fascia", "Flashing Mono Base");
        new FasciaType(doc, "Fascia", "Flashing Barge");
        // Profile symbols carry only an Angle parameter, set to 0, and no b or d sizes.
        Symbol(doc, "Profile Apex", "Profiles", "Apex Flashing").AddParameter("Angle", 0.0);
        Symbol(doc, "Profile Barge", "Profiles", "Barge Flashing").AddParameter("Angle", 0.0);
        // Flange width b and depth d are given in mm and stored in feet, e.g. d 200 mm ≈ 0.656 ft.
        Symbol(doc, "UB Column", "Structural Columns", "200UB", ("b", 100), ("d", 200));
        Symbol(doc, "UB Rafter", "Structural Framing", "250UB", ("b", 125), ("d", 250));
        Symbol(doc, "Z Purlin", "Structural Framing", "Z150", ("b", 65), ("d", 150));
        Symbol(doc, "C Girt", "Structural Framing", "C150", ("b", 65), ("d", 150));
        Symbol(doc, "SHS Post", "Structural Columns", "100SHS", ("b", 100), ("d", 100));
        Symbol(doc, "Rod Bracing", "Structural Framing", "M12", ("b", 12), ("d", 12));
        // No sizes are passed, so the params array is empty and the symbol gets no added
        // parameters.
        Symbol(doc, "Base Plate", "Structural Connections", "BP");
        var door = Symbol(doc, "Roller Door", "Doors", "3000x3000");
        // The door's size goes into built-in width and height parameters rather than named ones
        // added through Symbol.
        door.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM).Set(3000 / Ft);
        door.get_Parameter(BuiltInParameter.GENERIC_HEIGHT).Set(3000 / Ft);
        return doc;
    }

    public static VelmeBexDataModel Model(bool gable)
    {
        var model = new VelmeBexDataModel();
        model.ProjectInfo = new ProjectInformation
        {
            ProjectName = "Shed", ProjectNumber = "P-1", ProjectAddress = "1 Road", CustomerName = "Client", ProjectType = "Storage"
        };
        // Tuple assignments set several properties at once; lengths are in mm and the pitch is in
        // degrees.
        var a = model.ArchiticturalInfo;
        (a.IsGable, a.RoofPitch, a.KneeHeight, a.GroundLevel, a.GridMarkOffset, a.VerminGap) = (gable, 5, 4000, 150, 1000, 20);
        (a.SideWallPacking, a.EndWallPacking) = (100, 100);
        (a.WallCladdingType, a.RoofCladdingType, a.SkyLightType, a.GutterType, a.SlabType, a.SlabEdgeType) =
            ("Cladding 50", "Roof Sheet", "Skylight Sheet", "Quad Gutter", "Slab 100", "Thickening 300");
        // The main and end portals get identical single columns and single rafters, using the
        // column and rafter symbols Create registers.
        foreach (var portal in new[] { model.MainPortal, model.EndPortal })
            (portal.ColumnFamily, portal.ColumnType, portal.RafterFamily, portal.RafterType, portal.IsSingleColumn, portal.IsSingleRafter) =
                ("UB Column", "200UB", "UB Rafter", "250UB", true, true);
        model.Connections.BasePlateFamilyName = "Base Plate";
        var p = model.Purlins;
        (p.PurlinFamilyName, p.PurlinFamilyType, p.EdgePurlinSameAsPurlin, p.IsBetRafters) = ("Z Purlin", "Z150", true, true);
        (p.PurlinSpacing, p.TopSpacing, p.BottomSpacing, p.ApexSpacing) = (1200, 900, 200, 100);
        var g = model.Girts;
        (g.GirtFamilyName, g.GirtFamilyType, g.IsBetColumns, g.GirtSpacing, g.TopSpacing, g.BottomSpacing, g.Girt1_2_Spacing) =
            ("C Girt", "C150", true, 1200, 300, 200, 1000);
        (model.WindPost.PostFamilyName, model.WindPost.PostFamilyType, model.WindPost.IsSingleWindPost, model.WindPost.IsToEndGrids) =
            ("SHS Post", "100SHS", true, true);
        (model.Bracing.BracingFamily, model.Bracing.BracingType) = ("Rod Bracing", "M12");
        // Two 6000 mm bays on grids 1 and 2; grid 1 asks for wall and roof bracing and grid 2 for
        // a skylight.
        model.XGrids.Add(new CB_Grid("1") { Spacing = 6000, SourceId = "x1", AddWallBracing = true, AddRoofBracing = true });
        model.XGrids.Add(new CB_Grid("2") { Spacing = 6000, SourceId = "x2", AddSkyLight = true });
        // A and B at 4000 mm each give the 8000 mm span.
        model.YGrids.Add(new CB_Grid("A") { Spacing = 4000, SourceId = "yA", AddWallBracing = true });
        model.YGrids.Add(new CB_Grid("B") { Spacing = 4000, SourceId = "yB" });
        // The opening sits on grid A, 1500 mm into the first span, and names the Roller Door
        // family and 3000x3000 type that Create sets up.
        model.OpeningAttachment.Add(new OpeningAttachment
        {
            GridId = "A", PerpendicularGrid1 = "span 1 (Grid 1-2)", Offset = 1500, OpeningFamily = "Roller Door", OpeningType = "3000x3000",
            HeaderHeight = 3200, StudsQty = "1", HeaderQty = "1", HeaderOrientation = "Horizontal"
        });
        return model;
    }

    /// <summary>
    /// Each call makes a new Family, even for a family name already used, and returns the symbol so
    /// callers can set more parameters on it.
    /// </summary>
    private static FamilySymbol Symbol(Document doc, string family, string category, string type, params (string Name, double Mm)[] sizes)
    {
        var symbol = new FamilySymbol(new Family(doc, family, category), type);
        foreach (var (name, mm) in sizes)
            symbol.AddParameter(name, mm / Ft);
        return symbol;
    }
}
