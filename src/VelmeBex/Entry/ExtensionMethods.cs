/*
 * Converts Revit lines, points and lengths between millimetres and Revit's internal feet, and
 * builds derived geometry such as extended, mirrored and rafter-offset lines. It also places
 * structural columns, framing members and knee plates into a document. The extension methods hand
 * unit math and element rotation to the Helpers class, which wraps UnitUtils and
 * ElementTransformUtils. Creation methods call Document.Create, so they need an open transaction
 * on that document. Placement methods set instance parameters right after creation and rotate
 * last. RvtColumn is a plain holder of column size, location and height.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;


namespace VelmeBex
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Filters by family name, then by type name, using exact case-sensitive equality. Returns
        /// null when nothing matches, or the first symbol in enumeration order when several do.
        /// </summary>
        public static FamilySymbol GetFamilySymbol(this IEnumerable<FamilySymbol> familySymbols, string familyName, string familyType)
        {
            return familySymbols.Where(o => o.FamilyName == familyName).Where(x => x.Name == familyType).FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds each line with its end points converted from millimetres to internal feet,
        /// collecting the results into a new list in input order.
        /// </summary>
        public static List<Line> ConvertToFeet(this IEnumerable<Line> Lines)
        {
            var convertedLines = new List<Line>();
            Lines.ToList().ForEach(x => convertedLines.Add(x.ConvertToFeet()));
            return convertedLines;
        }

        /// <summary>
        /// Inverse of the list conversion above: end points go from internal feet to millimetres,
        /// and the results come back in input order.
        /// </summary>
        public static List<Line> ConvertToMM(this IEnumerable<Line> Lines)
        {
            var convertedLines = new List<Line>();
            Lines.ToList().ForEach(x => convertedLines.Add(x.ConvertToMM()));
            return convertedLines;
        }

        /// <summary>
        /// Rebuilds the line from both converted end points. Millimetre input shrinks by a factor
        /// of 304.8, so a line that falls below Revit's short-curve tolerance after conversion
        /// makes CreateBound throw.
        /// </summary>
        public static Line ConvertToFeet(this Line Line)
        {
            return Line.CreateBound(Line.GetEndPoint(0).ConvertToFeet(), Line.GetEndPoint(1).ConvertToFeet());
        }

        /// <summary>
        /// Moves each end outward along the unit direction by ExtensionValue, so the length grows
        /// by twice that value. For example, (0,0,0)-(10,0,0) extended by 1 becomes
        /// (-1,0,0)-(11,0,0); a negative value shortens the line from both ends.
        /// </summary>
        public static Line ExtendFromBothEnds(this Line Line, double ExtensionValue)
        {
            var Line_EP1 = Line.GetEndPoint(0) - (Line.Direction.Normalize() * ExtensionValue);
            var Line_EP2 = Line.GetEndPoint(1) + (Line.Direction.Normalize() * ExtensionValue);

            return Line.CreateBound(Line_EP1, Line_EP2);
        }

        /// <summary>
        /// Applies the same per-line extension as the single-line overload, reading the source
        /// sequence by index through ElementAt and returning a new list in input order.
        /// </summary>
        public static List<Line> ExtendFromBothEnds(this IEnumerable<Line> Lines, double ExtensionValue)
        {
            var updatedLines = new List<Line>();
            for (var i = 0; i < Lines.Count(); i++)
            {
                var Line_EP1 = Lines.ElementAt(i).GetEndPoint(0) - (Lines.ElementAt(i).Direction.Normalize() * ExtensionValue);
                var Line_EP2 = Lines.ElementAt(i).GetEndPoint(1) + (Lines.ElementAt(i).Direction.Normalize() * ExtensionValue);

                updatedLines.Add(Line.CreateBound(Line_EP1, Line_EP2));
            }
            return updatedLines;
        }

        /// <summary>
        /// Offsets the rafter's top line by rafterDepth, perpendicular to the rafter within its
        /// vertical plane and pointing downward.
        /// </summary>
        public static Line GetBottomLineOfRafter(this Line rafterTopLine, double rafterDepth)
        {
            var rafterTopLinePoint1 = rafterTopLine.GetEndPoint(0);
            var rafterTopLinePoint2 = rafterTopLine.GetEndPoint(1);

            var rafterTopLineDir = rafterTopLine.Direction.Normalize();

            // (d × Z) × d equals Z minus its component along d, which is the upward perpendicular
            // to d in the rafter's vertical plane. For a horizontal rafter along X it gives
            // (0,0,1).
            var direction = rafterTopLineDir.CrossProduct(XYZ.BasisZ).CrossProduct(rafterTopLineDir).Normalize();
            // Before normalising, that vector's Z is 1 minus the square of d's Z, so it is
            // positive for any non-vertical rafter and is flipped here to point down. The
            // horizontal example becomes (0,0,-1), placing the bottom line rafterDepth below the
            // top line.
            if (direction.Z > 0)
            {
                direction = new XYZ(-direction.X, -direction.Y, direction.Z * -1);
            }

            var rafterBottomLinePoint1 = rafterTopLinePoint1 + direction * rafterDepth;
            var rafterBottomLinePoint2 = rafterTopLinePoint2 + direction * rafterDepth;

            return Line.CreateBound(rafterBottomLinePoint1, rafterBottomLinePoint2); ;
        }

        /// <summary>
        /// Rebuilds the line with both end points converted from internal feet to millimetres.
        /// </summary>
        public static Line ConvertToMM(this Line Line)
        {
            return Line.CreateBound(Line.GetEndPoint(0).ConvertToMM(), Line.GetEndPoint(1).ConvertToMM());
        }

        /// <summary>
        /// Point-list conversions map each point through Helpers and collect the results into a new
        /// list in input order.
        /// </summary>
        public static List<XYZ> ConvertToFeet(this IEnumerable<XYZ> points)
        {
            var convertedpoints = new List<XYZ>();
            points.ToList().ForEach(x => convertedpoints.Add(x.ConvertToFeet()));
            return convertedpoints;
        }

        public static List<XYZ> ConvertToMM(this IEnumerable<XYZ> points)
        {
            var convertedpoints = new List<XYZ>();
            points.ToList().ForEach(x => convertedpoints.Add(x.ConvertToMM()));
            return convertedpoints;
        }

        /// <summary>
        /// The point and scalar overloads below delegate to Helpers, which calls UnitUtils with
        /// millimetres as the external unit.
        /// </summary>
        public static XYZ ConvertToFeet(this XYZ point)
        {
            return Helpers.ConvertToFeet(point);
        }

        public static XYZ ConvertToMM(this XYZ point)
        {
            return Helpers.ConvertToMM(point);
        }

        public static double ConvertToFeet(this double number)
        {
            return Helpers.ConvertToFeet(number);
        }

        /// <summary>
        /// Radians to degrees; for example, Math.PI / 2 gives 90.
        /// </summary>
        public static double ToDegree(this double angle)
        {
            return angle * 180.0 / Math.PI;
        }

        /// <summary>
        /// Degrees to radians, the unit ElementTransformUtils.RotateElement expects; for example,
        /// 180 gives Math.PI.
        /// </summary>
        public static double ToRad(this double angle)
        {
            return angle * Math.PI / 180.0;
        }

        public static double ConvertToMM(this double number)
        {
            return Helpers.ConvertToMM(number);
        }

        /// <summary>
        /// Averages the two end points component by component; for example, (0,0,0)-(10,4,2) gives
        /// (5,2,1).
        /// </summary>
        public static XYZ GetMidPoint(this Line Line)
        {
            return ((Line.GetEndPoint(0)) + (Line.GetEndPoint(1))) / 2;
        }

        /// <summary>
        /// When both ends have equal Z, the second end point (index 1) is returned.
        /// </summary>
        public static XYZ GetEndPointWithMinimumZ(this Line Line)
        {
            var p1 = Line.GetEndPoint(0);
            var p2 = Line.GetEndPoint(1);

            return p1.Z < p2.Z ? p1 : p2;
        }

        /// <summary>
        /// Ties here also resolve to the second end point.
        /// </summary>
        public static XYZ GetEndPointWithMaximumZ(this Line Line)
        {
            var p1 = Line.GetEndPoint(0);
            var p2 = Line.GetEndPoint(1);

            return p1.Z > p2.Z ? p1 : p2;
        }

        /// <summary>
        /// Builds a reflection across the plane and applies it to produce a new curve; the as-cast
        /// yields null if that curve is not a Line.
        /// </summary>
        public static Line Mirror(this Line Line, Plane plane)
        {
            return Line.CreateTransformed(Transform.CreateReflection(plane)) as Line;
        }

        /// <summary>
        /// Lazy: each reflection is built and applied only when the returned sequence is
        /// enumerated, and again on every enumeration.
        /// </summary>
        public static IEnumerable<Line> Mirror(this IEnumerable<Line> Lines, Plane plane)
        {
            return Lines.Select(line => line.CreateTransformed(Transform.CreateReflection(plane)) as Line);
        }

        /// <summary>
        /// Places a structural column at the point on the level, then sets the top level to that
        /// same level, so the top is placed by TOP_LEVEL_OFFSET_PARAM relative to it when that
        /// parameter exists.
        /// </summary>
        public static FamilyInstance CreateColumn(this XYZ location, Document _doc, FamilySymbol familySymbol, Level level, double TOP_LEVEL_OFFSET_PARAM, bool Flip = false, bool Rotate = false, double angle = 0.0, bool IsUsingColumnNestedConnections = false)
        {
            var familyInstance = _doc.Create.NewFamilyInstance(location, familySymbol, level, StructuralType.Column);
            familyInstance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM)?.Set(TOP_LEVEL_OFFSET_PARAM);
            familyInstance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).Set(level.Id);

            // Unless nested connections are in use, the optional Connection Top and Connection
            // Bottom parameters are set to 0. Families lacking them are skipped by the
            // null-conditional calls.
            if (!IsUsingColumnNestedConnections)
            {
                familyInstance.LookupParameter("Connection Top")?.Set(0);
                familyInstance.LookupParameter("Connection Bottom")?.Set(0);
            }

            if (Flip)
            {
                familyInstance.rotate();
            };

            // Rotation comes after any flip and turns the column by angle, in radians, about a
            // vertical axis through location.
            if (Rotate)
            {
                Helpers.RotateElement(_doc, familyInstance, location, angle, RotateAround.Z_Axis);
            }

            return familyInstance;
        }

        /// <summary>
        /// Creates one framing member per line in input order, passing every setting unchanged to
        /// CreateFamilyInstance.
        /// </summary>
        public static List<FamilyInstance> CreateFamilyInstances(this List<Line> Lines, Autodesk.Revit.DB.Document _doc, Autodesk.Revit.DB.FamilySymbol FramingFamilySymbol, Autodesk.Revit.DB.Level ZeroLevel, double rotation = 0, StructuralInstanceUsage structuralInstanceUsage = StructuralInstanceUsage.TrussWeb, double START_EXTENSION = 0, double END_EXTENSION = 0, ZJustification Z_JUSTIFICATION = ZJustification.Top)
        {
            var familyInstances = new List<FamilyInstance>();
            Lines.ForEach(l => familyInstances.Add(CreateFamilyInstance(l, _doc, FramingFamilySymbol, ZeroLevel, rotation, structuralInstanceUsage, START_EXTENSION, END_EXTENSION, Z_JUSTIFICATION)));
            return familyInstances;
        }

        /// <summary>
        /// Places a beam-type framing instance along the line on ZeroLevel. It then sets the level
        /// reference, justifications, optional cross-section rotation, join behaviour, end
        /// extensions and structural usage.
        /// </summary>
        public static FamilyInstance CreateFamilyInstance(this Line Line, Autodesk.Revit.DB.Document _doc, Autodesk.Revit.DB.FamilySymbol FramingFamilySymbol, Autodesk.Revit.DB.Level ZeroLevel, double rotation = 0, StructuralInstanceUsage structuralInstanceUsage = StructuralInstanceUsage.TrussWeb, double START_EXTENSION = 0, double END_EXTENSION = 0, ZJustification Z_JUSTIFICATION = ZJustification.Top)
        {
            var framingElement = _doc.Create.NewFamilyInstance(Line, FramingFamilySymbol, ZeroLevel, StructuralType.Beam);
            framingElement
                .get_Parameter(BuiltInParameter.ELEM_REFERENCE_LEVEL_HEIGHT_TYPE)
                .Set(2);

            framingElement
                .get_Parameter(BuiltInParameter.Z_JUSTIFICATION)
                .Set((int)Z_JUSTIFICATION);

            framingElement
                .get_Parameter(BuiltInParameter.Y_JUSTIFICATION)
                .Set(0);

            framingElement.LookupParameter("Cross-Section Rotation")?.Set(rotation);

            // Disallowing joins at the start (0) and end (1) keeps Revit from auto-joining the new
            // member to neighbouring framing.
            StructuralFramingUtils.DisallowJoinAtEnd(framingElement, 0);
            StructuralFramingUtils.DisallowJoinAtEnd(framingElement, 1);

            // Extensions are written as given, so callers must pass internal units.
            framingElement
                .get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_EXTENSION)
                .Set(START_EXTENSION);

            framingElement
                .get_Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_EXTENSION)
                .Set(END_EXTENSION);

            (framingElement.get_Parameter(BuiltInParameter.INSTANCE_STRUCT_USAGE_PARAM))?.Set((int)structuralInstanceUsage);

            return framingElement;
        }

        /// <summary>
        /// Depth comes from parameter d, and width from b, falling back to bf only when b is
        /// absent. Either item is null when no matching type parameter exists; values are in
        /// Revit's internal units.
        /// </summary>
        public static (double? Depth, double? Width) GetSectionInfo(this FamilySymbol column)
        {
            var width = column.LookupParameter("b")?.AsDouble();
            width = width is null ? column.LookupParameter("bf")?.AsDouble() : width;
            return (column.LookupParameter("d")?.AsDouble(), width);
        }

        /// <summary>
        /// Places a framing instance of unknown structural type at the point on the level,
        /// optionally rotated by angle about a vertical axis through that point.
        /// </summary>
        public static FamilyInstance CreateKneePlates(this XYZ location, Document _doc, FamilySymbol familySymbol, Level level, double TOP_LEVEL_OFFSET_PARAM, bool Flip = false, bool Rotate = false, double angle = 0.0, bool IsUsingColumnNestedConnections = false)
        {
            var familyInstance = _doc.Create.NewFamilyInstance(location, familySymbol, level, StructuralType.UnknownFraming);

            if (Rotate)
            {
                Helpers.RotateElement(_doc, familyInstance, location, angle, RotateAround.Z_Axis);
            }

            return familyInstance;
        }
    }

    /// <summary>
    /// Holds static conversions between millimetres and Revit internal feet, axis rotation of
    /// elements, and a geometry join that reports failure as false.
    /// </summary>
    internal class Helpers
    {
        public static void RotateElement(Document doc, Element element, XYZ point, double angle, RotateAround Axis)
        {
            // The rotation axis is a one-foot bound line from point along the chosen basis vector;
            // any other enum value falls back to the Z axis.
            var point1 = point;
            XYZ? point2 = null;

            switch (Axis)
            {
                case RotateAround.X_Axis:
                    point2 = point + XYZ.BasisX;
                    break;

                case RotateAround.Y_Axis:
                    point2 = point + XYZ.BasisY;
                    break;

                case RotateAround.Z_Axis:
                    point2 = point + XYZ.BasisZ;
                    break;

                default:
                    point2 = point + XYZ.BasisZ;
                    break;
            }

            Line axis = Line.CreateBound(point1, point2);

            ElementTransformUtils.RotateElement(doc, element.Id, axis, angle);
        }

        /// <summary>
        /// Any exception thrown by JoinGeometryUtils is caught and reported as false instead of
        /// propagating.
        /// </summary>
        public static bool Join(Document doc, Element element1, Element element2)
        {
            try
            {
                JoinGeometryUtils.JoinGeometry(doc, element1, element2);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Converts each coordinate separately, so a component of 304.8 mm becomes 1.0.
        /// </summary>
        public static XYZ ConvertToFeet(XYZ point)
        {
            return new XYZ(
                UnitUtils.ConvertToInternalUnits(point.X, UnitTypeId.Millimeters),
                UnitUtils.ConvertToInternalUnits(point.Y, UnitTypeId.Millimeters),
                UnitUtils.ConvertToInternalUnits(point.Z, UnitTypeId.Millimeters));
        }

        public static XYZ ConvertToMM(XYZ point)
        {
            return new XYZ(
                UnitUtils.ConvertFromInternalUnits(point.X, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point.Y, UnitTypeId.Millimeters),
                UnitUtils.ConvertFromInternalUnits(point.Z, UnitTypeId.Millimeters));
        }

        public static Line ConvertToFeet(Line line)
        {
            return Line.CreateBound(line.GetEndPoint(0).ConvertToFeet(), line.GetEndPoint(1).ConvertToFeet());
        }

        /// <summary>
        /// Scalar form: 304.8 mm becomes 1.0 internal foot, and ConvertToMM below maps 1.0 back to
        /// 304.8.
        /// </summary>
        public static double ConvertToFeet(double Number)
        {
            return UnitUtils.ConvertToInternalUnits(Number, UnitTypeId.Millimeters);
        }
        public static double ConvertToMM(double Number)
        {
            return UnitUtils.ConvertFromInternalUnits(Number, UnitTypeId.Millimeters);
        }
        public static Line ConvertToMM(Line line)
        {
            return Line.CreateBound(line.GetEndPoint(0).ConvertToMM(), line.GetEndPoint(1).ConvertToMM());
        }
    }

    /// <summary>
    /// Plain data holder for column size, location and height; no unit conversion is applied to its
    /// values here.
    /// </summary>
    internal class RvtColumn
    {
        public double Width { get; set; }
        public double Depth { get; set; }
        public XYZ Location { get; set; }
        public double Height { get; set; }
    }
}
