/*
 * Builds a rectangular structural foundation slab over the outermost grid lines and puts slab
 * edges along its top perimeter. Floor.Create takes the closed loop drawn from the first and last
 * vertical and horizontal grid lines. The slab's solid geometry is then read back after a
 * regenerate. Four top horizontal edges receive SlabEdge elements, and each one is joined to the
 * slab. GetUnRepeatedName separately gives a family-symbol name that no existing symbol uses.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        private void SetFoundationSlab()
        {
            // Takes the first structural-foundation floor type whose name equals the configured
            // slab type; Floor.Create below uses its Id, so a matching type must exist.
            FloorType floorType = new FilteredElementCollector(_doc)
.OfClass(typeof(FloorType))
.OfCategory(BuiltInCategory.OST_StructuralFoundation)
.FirstOrDefault(x => x.Name == _velmeBexDataModel.ArchiticturalInfo.SlabType) as FloorType;
            Level level = _Levels.Item3;
            CurveLoop curveLoop = new CurveLoop();
            // Each side must start where the previous one ended to close the loop, so the first
            // vertical and first horizontal grid lines are traversed from Item2 to Item1.
            curveLoop.Append(Line.CreateBound(VerticalGridLines.FirstOrDefault()!.Item2.ConvertToFeet(), VerticalGridLines.FirstOrDefault()!.Item1.ConvertToFeet()));
            curveLoop.Append(Line.CreateBound(HorizontalGridLines.LastOrDefault()!.Item1.ConvertToFeet(), HorizontalGridLines.LastOrDefault()!.Item2.ConvertToFeet()));
            curveLoop.Append(Line.CreateBound(VerticalGridLines.LastOrDefault()!.Item1.ConvertToFeet(), VerticalGridLines.LastOrDefault()!.Item2.ConvertToFeet()));
            curveLoop.Append(Line.CreateBound(HorizontalGridLines.FirstOrDefault()!.Item2.ConvertToFeet(), HorizontalGridLines.FirstOrDefault()!.Item1.ConvertToFeet()));
            IList<CurveLoop> curveLoops = new List<CurveLoop>()
            {
                curveLoop
            };
            Floor slab = Floor.Create(_doc, curveLoops, floorType.Id, level.Id);
            slab.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL)?.Set(1);
            // Regenerating first gives the new floor geometry whose edges can be read below.
            _doc.Regenerate();
            var slabGeometry = slab.get_Geometry(new Options { ComputeReferences = true });
            SlabEdgeType defaultSlabEdge = new FilteredElementCollector(_doc).OfClass(typeof(SlabEdgeType)).Cast<SlabEdgeType>().FirstOrDefault(x => x.Name == _velmeBexDataModel.ArchiticturalInfo.SlabEdgeType);
            List<Autodesk.Revit.DB.Edge> orderEdges = new List<Autodesk.Revit.DB.Edge>();
            foreach (GeometryObject geomObj in slabGeometry)
            {
                Solid solid = geomObj as Solid;
                if (solid != null && solid.Faces.Size > 0)
                {
                    var iter = solid.Edges.ForwardIterator();
                    iter.Reset();
                    while (iter.MoveNext())
                    {
                        Autodesk.Revit.DB.Edge edge = iter.Current as Autodesk.Revit.DB.Edge;
                        orderEdges.Add(edge);
                    }
                }
            }
            List<SlabEdge> SlabEdges = new List<SlabEdge>();
            // Keeps edges with both endpoints at the same Z, sorts them highest first and takes
            // four, which for this rectangle are the top face's perimeter edges.
            var selectedEdges = orderEdges.Where(c => c.AsCurve().GetEndPoint(0).Z == c.AsCurve().GetEndPoint(1).Z).OrderByDescending(x => x.AsCurve().GetEndPoint(0).Z).Take(4).ToList();
            for (int i = 0; i < selectedEdges.Count; i++)
            {
                var edge = _doc.Create.NewSlabEdge(defaultSlabEdge, selectedEdges[i].Reference);
                SlabEdges.Add(edge);
            }
            // Regenerates so the new slab edges exist before they are joined to the slab.
            _doc.Regenerate();
            foreach (var item in SlabEdges)
            {
                Helpers.Join(_doc, item, slab);
            }
        }

        private string GetUnRepeatedName(string name)
        {
            var familySymbolsCollection = new FilteredElementCollector(_doc)
            .OfClass(typeof(FamilySymbol))
             .WhereElementIsElementType().Cast<FamilySymbol>();
            int count = 0;
            var NewName = name;
            // The suffix is always added to the original name, so if "Pad" and "Pad(1)" both exist
            // the result is "Pad(2)".
            while (familySymbolsCollection.Where(x => x.Name == NewName).Count() > 0)
            {
                count++;
                NewName = name + "(" + count + ")";
            }
            return NewName;
        }


    }
}
