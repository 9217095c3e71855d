/*
 * Builds a steel-frame building model in the open Revit document from a VelmeBexDataModel, one
 * named phase at a time. Most phases follow one pattern: find a family symbol by family and type
 * name, pass the layout lists held in this class's fields to a vertex calculator, convert its
 * points and lines to feet, and place instances. Fields written by one phase are read by later
 * ones. For example, SetWindPost assigns WindPostLocations, which SetBracing passes to its
 * calculator, so the windposts phase must run before bracing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using VelmeBex.BuildingVerticesCalculator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        /// <summary>
        /// Document, UI document and application are set once in the constructor and never
        /// reassigned.
        /// </summary>
        private readonly Document _doc;
        private readonly UIDocument _uiDoc;
        private readonly UIApplication _app;
        private double RoofOffset;
        /// <summary>
        /// Purlin lines grouped by roof plan location and then by purlin type; handed to the
        /// bracing calculator.
        /// </summary>
        private Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> PurlinsInfo;
        /// <summary>
        /// Girt lines per shed face plus two numbers, shared by the wind post and bracing
        /// calculators.
        /// </summary>
        private (Dictionary<ShedFaceType, List<Line>>, double, double) GirtsInfo;
        /// <summary>
        /// Four levels: SetBracing reads the elevations of Item1 and Item2 in millimetres, and
        /// SetWindPost places posts on Item3.
        /// </summary>
        private (Level, Level, Level, Level) _Levels;

        public VelmeBexDataModel? _velmeBexDataModel { get; set; }
        private List<Autodesk.Revit.DB.FootPrintRoof> footPrintRoofs = new List<Autodesk.Revit.DB.FootPrintRoof>();
        private List<List<Edge>> RoofsEgdeList = new List<List<Edge>>();
        private List<List<Line>> RoofsLineList = new List<List<Line>>();

        /// <summary>
        /// Each entry holds a start point, an end point and a string for one vertical grid line.
        /// </summary>
        private List<Tuple<XYZ, XYZ, string>> VerticalGridLines = new List<Tuple<XYZ, XYZ, string>>();
        /// <summary>
        /// Two points plus two sizes per column; SetConnections reads Item3 as depth and Item4 as
        /// width.
        /// </summary>
        private List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        private List<Tuple<Line, Line, double, double>> VerticalBeamLocation = new List<Tuple<Line, Line, double, double>>();
        private List<Tuple<XYZ, XYZ, string>> HorizontalGridLines = new List<Tuple<XYZ, XYZ, string>>();
        /// <summary>
        /// Each entry is a group of post points and one value that SetWindPost passes to
        /// CreateColumn for every point in the group.
        /// </summary>
        private List<(List<XYZ>, double)> WindPostLocations = new List<(List<XYZ>, double)>();

        private List<Grid> _grids = new List<Grid>();
        private List<ShedFace> ShedFaces = new List<ShedFace>();

        public RevitFuncs(Document doc, UIDocument uiDoc, UIApplication app, VelmeBexDataModel VelmeBexDataModel)
        {
            _doc = doc;
            _uiDoc = uiDoc;
            _app = app;
            _velmeBexDataModel = VelmeBexDataModel;
        }

        public bool Generate()
        {
            // Phases run strictly in GenerationPhaseOrder; an exception from any phase stops the
            // loop and propagates, so true is returned only when every phase finished.
            foreach (var phaseKey in GenerationPhaseOrder)
                RunPhase(phaseKey);
            return true;
        }

        public void RunPhase(string phaseKey)
        {
            // Keys are matched exactly and case-sensitively; any other string throws
            // ArgumentOutOfRangeException before anything is created.
            switch (phaseKey)
            {
                case "project":
                    SetProjectInformation();
                    break;
                case "grids":
                    SetGrids();
                    break;
                case "levels":
                    SetLevels();
                    break;
                case "roofs":
                    SetRoof();
                    break;
                case "views":
                    SetViews();
                    break;
                case "walls":
                    SetWalls();
                    break;
                case "foundation":
                    SetFoundationSlab();
                    break;
                case "columns":
                    SetColumns();
                    break;
                case "rafters":
                    SetRafters();
                    break;
                case "purlins":
                    SetPurlins();
                    break;
                case "girts":
                    SetGirts();
                    break;
                case "windposts":
                    SetWindPost();
                    break;
                case "bracing":
                    SetBracing();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(phaseKey), phaseKey, "Unknown generation phase.");
            }
        }

        private void SetConnections()
        {
            // Knee plates need this exact family name; if it is absent, no connections of any kind
            // are placed, apex plates included.
            var kneeplateType = new FilteredElementCollector(_doc)
                .OfClass(typeof(FamilySymbol))
                .WhereElementIsElementType()
                .Cast<FamilySymbol>()
                .Where(o => o.FamilyName == "Quabetra Knee Plates Set")
                .FirstOrDefault();
            if (kneeplateType == null)
                return;
            var con = new ConnectionVertixCalculator(VerticalColumnLocation, VerticalBeamLocation, VerticalGridLines, _Levels);
            var locs = con.GetSouthKneeLocations().ConvertToFeet();
            // i pairs the nth knee location with the nth column entry, so VerticalColumnLocation
            // must have at least as many entries as there are locations, or indexing throws.
            int i = 0;
            foreach (var loc in locs)
            {
                var columnDepth = VerticalColumnLocation[i].Item3;
                var columnWidth = VerticalColumnLocation[i].Item4;
                // South plates get a rotation of π and the true flag that north plates do not;
                // their Angle is the roof pitch in radians.
                var instance = loc.CreateKneePlates(_doc, kneeplateType, null, 0, false, true, Math.PI);
                instance.LookupParameter("Angle").Set(_velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToRad());
                instance.LookupParameter("X").Set(columnWidth.ConvertToFeet());
                instance.LookupParameter("Y").Set(columnDepth.ConvertToFeet());
                i++;
            }


            // North locations are sorted by X before pairing, so column sizes are matched in X
            // order.
            locs = con.GetNorthKneeLocations().OrderBy(x => x.X).ConvertToFeet();

            // On a gable roof, north plates slope like south ones; on a mono-pitch roof, the pitch
            // is negated.
            double angle = _velmeBexDataModel.ArchiticturalInfo.IsGable ? _velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToRad() : -_velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToRad();
            i = 0;
            foreach (var loc in locs)
            {
                var columnDepth = VerticalColumnLocation[i].Item3;
                var columnWidth = VerticalColumnLocation[i].Item4;
                var instance = loc.CreateKneePlates(_doc, kneeplateType, null, 0, false, false);
                instance.LookupParameter("Angle").Set(angle);
                instance.LookupParameter("X").Set(columnWidth.ConvertToFeet());
                instance.LookupParameter("Y").Set(columnDepth.ConvertToFeet());
                i++;
            }


            var ApexSymbols = new FilteredElementCollector(_doc)
                             .OfClass(typeof(Family))
                             .Cast<Family>()
                             .Where(x => x.FamilyCategory.Name == "Structural Connections").ToList();
            // Apex types must contain "Apex" in the family name, and both "SS200" and "@" plus the
            // pitch text in the type name; a pitch of 10 looks for "@10".
            var apexPlateTypes = new FilteredElementCollector(_doc)
               .OfClass(typeof(FamilySymbol))
               .WhereElementIsElementType()
               .Cast<FamilySymbol>()
               .Where(x => x.FamilyName.Contains("Apex") && x.Name.Contains("@" + _velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToString()) && x.Name.Contains("SS200")).ToList();
            // Apex plates are placed only for gable roofs with a matching type: each is created
            // from the knee plate symbol, then its Type parameter is switched to the first
            // matching apex type.
            if (_velmeBexDataModel.ArchiticturalInfo.IsGable && apexPlateTypes.Any())
            {
                locs = con.GetApexLocations().ConvertToFeet();
                foreach (var loc in locs)
                {
                    var apexPlate = loc.CreateKneePlates(_doc, kneeplateType, null, 0, false, false);
                    apexPlate.LookupParameter("Type").Set(apexPlateTypes.First().Id);
                }
            }
        }
        private void SetBracing()
        {
            var BracingSymbol = new FilteredElementCollector(_doc)
               .OfClass(typeof(FamilySymbol))
               .WhereElementIsElementType()
               .Cast<FamilySymbol>()
               .Where(o => o.FamilyName == _velmeBexDataModel.Bracing.BracingFamily && o.Name == _velmeBexDataModel.Bracing.BracingType)
               .FirstOrDefault();
            // Missing bracing family or type silently skips all bracing.
            if (BracingSymbol == null)
                return;
            if (!BracingSymbol.IsActive)
            {
                BracingSymbol.Activate();
            }
            var bracing = new BracingVertixCalculator(VerticalGridLines, VerticalColumnLocation, HorizontalGridLines, _Levels.Item2.Elevation.ConvertToMM(), _Levels.Item1.Elevation.ConvertToMM(), _velmeBexDataModel.ArchiticturalInfo.IsGable, _velmeBexDataModel.XGrids.ToList(), _velmeBexDataModel.YGrids.ToList(), WindPostLocations, VerticalBeamLocation, GirtsInfo, PurlinsInfo);
            // Each bracing set depends on a flag on any grid in its direction: X grids control
            // north–south walls and the roof, Y grids control east–west walls.
            // ExtendFromBothEnds(-250) is applied while lines are still in millimetres, before
            // ConvertToFeet.
            if (_velmeBexDataModel.XGrids.Any(x => x.AddWallBracing))
            {
                bracing.GetNorthSouthWallBracingLines().ExtendFromBothEnds(-250).ConvertToFeet().CreateFamilyInstances(_doc, BracingSymbol, null, Math.PI / 2, StructuralInstanceUsage.TrussWeb);
            }
            if (_velmeBexDataModel.XGrids.Any(x => x.AddRoofBracing))
            {
                bracing.GetEastWestRoofBracingLines().ExtendFromBothEnds(-250).ConvertToFeet().CreateFamilyInstances(_doc, BracingSymbol, null, 0, StructuralInstanceUsage.TrussWeb);
            }
            if (_velmeBexDataModel.YGrids.Any(x => x.AddWallBracing))
            {
                bracing.GetEastWestWallBracingLines().ExtendFromBothEnds(-250).ConvertToFeet().CreateFamilyInstances(_doc, BracingSymbol, null, Math.PI / 2, StructuralInstanceUsage.TrussWeb);
            }
        }
        private void SetWindPost()
        {
            var wpInfo = _velmeBexDataModel.WindPost;
            var windPostSymbol = new FilteredElementCollector(_doc)
               .OfClass(typeof(FamilySymbol))
               .WhereElementIsElementType()
               .Cast<FamilySymbol>()
               .Where(o => o.FamilyName == wpInfo.PostFamilyName && o.Name == wpInfo.PostFamilyType)
               .FirstOrDefault();
            // Without the configured post family and type, no posts or base plates are placed and
            // WindPostLocations keeps its earlier value.
            if (windPostSymbol == null)
                return;
            if (!windPostSymbol.IsActive)
            {
                windPostSymbol.Activate();
                // Regenerating after activation lets the symbol's section size be read on the next
                // line.
                _doc.Regenerate();
            }

            var (depth, width) = windPostSymbol.GetSectionInfo();
            var postDepth = depth.Value;
            var postWidth = width.Value;

            var wpCalculator = new WindPostVertixCalculator(
                wpInfo.IsSingleWindPost,
                wpInfo.IsToEndGrids,
                VerticalColumnLocation,
                VerticalBeamLocation,
                HorizontalGridLines,
                VerticalGridLines,
                postDepth.ConvertToMM(),
                postWidth.ConvertToMM(),
                GirtsInfo,
                _velmeBexDataModel.ArchiticturalInfo.IsGable
            );
            // The field keeps the calculator's unconverted points for SetBracing; the Select below
            // builds a new list in feet, so the field is not overwritten.
            WindPostLocations = wpCalculator.GetWindPostVertex();
            var locs = WindPostLocations;

            locs = locs.Select(x => (x.Item1.ConvertToFeet(), x.Item2.ConvertToFeet())).ToList();

            // The base plate symbol is chosen from the post depth in millimetres, the wind post
            // base plate family and the main portal single-column flag.
            var baseplate = GetBasePlateFamilySymbol(depth.Value.ConvertToMM(), _velmeBexDataModel.WindPost.BasePlateFamilyName, _velmeBexDataModel.MainPortal.IsSingleColumn);
            for (int i = 0; i < locs.Count; i++)
            {
                var loc = locs[i];
                // Even-indexed groups, and all groups when posts are single, face 3π/2; odd ones
                // face π/2, so with paired posts i=0 gives 3π/2 and i=1 gives π/2.
                var angle = i % 2 == 0 || wpInfo.IsSingleWindPost ? 3 * Math.PI / 2 : Math.PI / 2;
                foreach (var l in loc.Item1)
                {
                    l.CreateColumn(_doc, windPostSymbol, _Levels.Item3, loc.Item2, false, true, angle);
                    // Base plates always use 3π/2, whatever rotation the post above them got.
                    CreateBasePlate(baseplate, l, postWidth, 3 * Math.PI / 2, true);
                }
            }
        }

        public void SetProjectInformation()
        {
            try
            {
                var pr = _doc.ProjectInformation;
                var prInfo = _velmeBexDataModel.ProjectInfo;
                // Nothing is written when either the document's project information or the model's
                // ProjectInfo is null.
                if (pr != null && prInfo != null)
                {

                    // All five values are stored upper-cased; a null string makes ToUpper throw,
                    // and the catch below rethrows that same exception.
                    pr.Name = prInfo.ProjectName.ToUpper();
                    pr.Number = prInfo.ProjectNumber.ToUpper();
                    pr.BuildingName = prInfo.ProjectType.ToUpper();
                    pr.Address = prInfo.ProjectAddress.ToUpper();
                    pr.ClientName = prInfo.CustomerName.ToUpper();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        double GetApexHeight()
        {
            // Building length is the sum of all Y grid spacings, in the model's units.
            double BuildingLength = _velmeBexDataModel.YGrids.Sum(x => x.Spacing);
            var RoofPitch = _velmeBexDataModel.ArchiticturalInfo.RoofPitch;
            if (_velmeBexDataModel.ArchiticturalInfo.IsGable)
            {
                // A gable rises over half the length: with a length of 20000, a pitch of 10° and a
                // knee height of 6000, the rise is 10000·tan10° ≈ 1763, giving about 7763.
                double roofRise = Math.Abs(BuildingLength / 2 * Math.Tan(RoofPitch * Math.PI / 180));
                return _velmeBexDataModel.ArchiticturalInfo.KneeHeight + roofRise;
            }
            else
            {
                // A mono-pitch roof rises over the full length, so the same inputs give about 3527
                // + 6000 = 9527; Abs keeps the rise positive for a negative pitch.
                double roofRise = Math.Abs(BuildingLength * Math.Tan(RoofPitch * Math.PI / 180));
                return _velmeBexDataModel.ArchiticturalInfo.KneeHeight + roofRise;
            }
        }
    }
}
