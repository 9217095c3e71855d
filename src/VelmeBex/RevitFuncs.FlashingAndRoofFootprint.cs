/*
 * Adds roof flashings and builds footprint roofs in the Revit document. CreateFlashing reads
 * RoofsEgdeList, the data model's gable flag and the roof pitch. It finds or creates a fascia type
 * for that pitch and places it along the top level edge of the first edge list. It then places
 * barge flashings on the two longest top-touching edges of each list. When no matching type exists
 * it duplicates a profile family symbol and a fascia type, so it must run where document changes
 * are allowed. CreateRoofFootPrint turns a loop of vertices into a footprint roof with one sloped
 * edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
namespace VelmeBex
{
    internal partial class RevitFuncs
    { 
        private void CreateFlashing()
        {
            var flashedges = RoofsEgdeList.ToList();
            // Looks only at the first edge list and keeps edges whose two endpoints share both Z
            // and Y, which are level edges running along X, then takes the highest one; the
            // comparisons use exact double equality, so an edge must be precisely level to
            // qualify.
            var topEdge = flashedges.FirstOrDefault().Where(x => x.AsCurve().GetEndPoint(0).Z == x.AsCurve().GetEndPoint(1).Z && x.AsCurve().GetEndPoint(0).Y == x.AsCurve().GetEndPoint(1).Y).OrderByDescending(x => x.AsCurve().GetEndPoint(0).Z).FirstOrDefault();
            string Flashing = "";
            // The type name carries the pitch, so with pitch 15 a gable roof looks for "Flashing
            // Apex 15°" and a mono roof looks for "Flashing Mono Top 15°".
            if(_velmeBexDataModel.ArchiticturalInfo.IsGable == true)
            {
                Flashing = "Flashing Apex " + _velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToString() + "°";
            }
            else
            {
                Flashing = "Flashing Mono Top " + _velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToString() + "°";
            }
            var collector = new FilteredElementCollector(_doc);
            collector.OfClass(typeof(Autodesk.Revit.DB.Architecture.FasciaType));
            Autodesk.Revit.DB.Architecture.FasciaType FasciaType = collector.Where(x => x.Name == Flashing).Cast<Autodesk.Revit.DB.Architecture.FasciaType>().ToList().FirstOrDefault();
            // When no type has that exact name, one is built by duplicating an existing profile
            // and fascia type, so each pitch gets its own type that later runs can find by name.
            if (FasciaType == null)
            {
                if (_velmeBexDataModel.ArchiticturalInfo.IsGable == true)
                {                    
                    string Name = "Apex ";
                    collector = new FilteredElementCollector(_doc);
                    var profileType = collector.OfCategory(BuiltInCategory.OST_ProfileFamilies).Cast<FamilySymbol>().Where(x => x.Name.Contains(Name)).FirstOrDefault().Duplicate(Name + _velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToString() + "°");
                    // The profile's Angle parameter is set in radians, so pitch 15 gives 15 × π /
                    // 180 ≈ 0.2618.
                    profileType.LookupParameter("Angle").Set(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);                   
                    collector = new FilteredElementCollector(_doc);
                    var NewFasciaType = collector.OfClass(typeof(Autodesk.Revit.DB.Architecture.FasciaType)).Where(x => x.Name.Contains(Name)).ToList().Cast<Autodesk.Revit.DB.Architecture.FasciaType>().FirstOrDefault().Duplicate(Flashing) as Autodesk.Revit.DB.Architecture.FasciaType;
                    NewFasciaType.get_Parameter(BuiltInParameter.FASCIA_PROFILE)?.Set(profileType.Id);
                    FasciaType = NewFasciaType;
                }
                else
                {
                    var Name = "Barge";
                    collector = new FilteredElementCollector(_doc);                    
                    var profileType = collector.OfCategory(BuiltInCategory.OST_ProfileFamilies).Cast<FamilySymbol>().Where(x => x.FamilyName.Contains(Name)).FirstOrDefault()
                        .Duplicate(Name + " -" +_velmeBexDataModel.ArchiticturalInfo.RoofPitch.ToString() + "°");
                    // The mono barge profile gets the negated angle, so pitch 10 gives about
                    // -0.1745, and its duplicated name has " -" before the pitch.
                    profileType.LookupParameter("Angle").Set(-_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                    collector = new FilteredElementCollector(_doc);
                    var NewFasciaType = collector.OfClass(typeof(Autodesk.Revit.DB.Architecture.FasciaType)).Where(x => x.Name.Contains("Mono")).ToList().Cast<Autodesk.Revit.DB.Architecture.FasciaType>().FirstOrDefault().Duplicate(Flashing) as Autodesk.Revit.DB.Architecture.FasciaType;                    
                    NewFasciaType.get_Parameter(BuiltInParameter.FASCIA_PROFILE)?.Set(profileType.Id);
                    FasciaType = NewFasciaType;
                }                
            }

            _doc.Create.NewFascia(FasciaType, topEdge.Reference);
            string FlashingBarge = "Flashing Barge";
            // On both paths collector was last filtered to fascia types, so this searches the
            // fascia types for the exact name "Flashing Barge".
            var bargeFasciaType = collector.Where(x => x.Name == FlashingBarge).Cast<Autodesk.Revit.DB.Architecture.FasciaType>().ToList().FirstOrDefault();

            foreach (var edgelist in flashedges)
            {
                // Takes the highest Z over both endpoints of every edge in this list, so that only
                // edges reaching the top are kept below.
                var maximumZ = Math.Max(edgelist.Max(x => x.AsCurve().GetEndPoint(0).Z), edgelist.Max(x => x.AsCurve().GetEndPoint(1).Z));
                // Keeps edges running along Y (same X, different Y) that touch the top Z, orders
                // them by length and keeps the two longest; if a list has only one such edge, only
                // that edge gets a barge flashing.
                edgelist.Where(x => x.AsCurve().GetEndPoint(0).Y != x.AsCurve().GetEndPoint(1).Y && x.AsCurve().GetEndPoint(0).X == x.AsCurve().GetEndPoint(1).X)
                    .Where(x => x.AsCurve().GetEndPoint(0).Z == maximumZ || x.AsCurve().GetEndPoint(1).Z == maximumZ)
                    .OrderByDescending(x => x.AsCurve().Length).Take(2).ToList()
                    .ForEach(x => _doc.Create.NewFascia(bargeFasciaType, x.Reference));
            }
        }
        /// <summary>
        /// Creates a footprint roof of the named roof type on the given level from a closed
        /// polygon, sets one edge's slope and raises the roof base by offset.
        /// </summary>
        private FootPrintRoof CreateRoofFootPrint(Level level, List<XYZ> RoofVertices, double slope, string roofTypeName, double offset)
        {
            try
            {
                var collector = new FilteredElementCollector(_doc);
                collector.OfClass(typeof(Autodesk.Revit.DB.RoofType));
                var roofType = collector.Where(x => x.Name == roofTypeName).FirstOrDefault() as Autodesk.Revit.DB.RoofType;
                CurveArray curveArray = new CurveArray();
                for (int i = 0; i < RoofVertices.Count; i++)
                {
                    // Wraps the last vertex back to the first so the loop closes: with 4 vertices,
                    // i = 3 links vertex 3 to vertex 0.
                    int nextIndex = (i + 1) % RoofVertices.Count;
                    Line line = Line.CreateBound(RoofVertices[i], RoofVertices[nextIndex]);
                    curveArray.Append(line);
                }
                var modelCurveArr = new ModelCurveArray();
                FootPrintRoof fp = _doc.Create.NewFootPrintRoof(curveArray, level, roofType, out modelCurveArr);

                var e = modelCurveArr.ForwardIterator();
                e.Reset();
                int index = 0;
                // Walks the created model curves and marks only the fourth one (index 3) as
                // slope-defining with the given slope; with fewer than four curves, no edge gets a
                // slope.
                while (e.MoveNext())
                {
                    if (index == 3)
                    {
                        var crvFp = e.Current as ModelCurve;
                        fp.set_DefinesSlope(crvFp, true);
                        fp.set_SlopeAngle(crvFp, slope);
                        break;
                    }
                    index++;
                }

                // The offset is applied after the roof is created, through the base-level offset
                // parameter.
                fp.get_Parameter(BuiltInParameter.ROOF_BASE_LEVEL_OFFSET_PARAM).Set(offset);
                return fp;
            }
            catch (Exception)
            {
                throw;
            }
        }       
        //Ordered list of all target phases
        public static readonly string[] GenerationPhaseOrder = new[] {"project", "grids", "levels", "roofs", "views", "walls", "foundation", "columns", "rafters", "purlins", "girts", "windposts", "bracing" };
    }
}
