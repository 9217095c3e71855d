// Stand-in for Revit's API (RevitAPI.dll): the element classes this add-in reads and creates. Each element keeps
// its state (name, parameters, location, …) in one dictionary, so that a transaction can restore it on rollback.
// Plain: no regeneration, no joins, no warnings. Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        internal Element(Document document, string categoryName)
        {
            Document = document;
            Category = categoryName is null ? null : Category.Get(categoryName);
        }

        internal Dictionary<string, object> State { get; set; } = new Dictionary<string, object>();

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public Category Category { get; internal set; }
        public bool IsValidObject => Document.Contains(this);

        public virtual string Name
        {
            get => Get<string>("name") ?? string.Empty;
            set => Put("name", value);
        }

        public Location Location => State.TryGetValue("point", out var point)
            ? new LocationPoint((XYZ)point, Get<double>("rotation"))
            : State.TryGetValue("curve", out var curve) ? new LocationCurve((Curve)curve) : null;

        public ElementId GetTypeId() => Get<ElementId>("type") ?? ElementId.InvalidElementId;

        internal ElementId HostId => Get<ElementId>("host");

        /// <summary>
        /// Every built-in parameter gives a Parameter here, backed by the state key for the enum
        /// name, even one the element does not have; Revit's get_Parameter returns null for a
        /// parameter the element lacks.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameterId) => new Parameter(this, parameterId.ToString());

        public Parameter LookupParameter(string name) => State.ContainsKey(Parameter.Key(name)) ? new Parameter(this, name) : null;

        /// <summary>
        /// Elements that don't override this get an empty geometry here, whereas Revit's
        /// get_Geometry returns the element's actual model geometry.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options options) => new GeometryElement(new List<GeometryObject>());

        /// <summary>
        /// The filter argument is ignored here, so every dependent is returned; Revit returns only
        /// the dependents that pass the filter.
        /// </summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) => Document.DependentsOf(Id).Select(e => e.Id).ToList();

        internal T Get<T>(string key) => State.TryGetValue(key, out var value) && value is T typed ? typed : default;

        internal void Put(string key, object value) => State[key] = value;

        /// <summary>Stand-in only: a parameter that the element's family or template defines.</summary>
        internal void AddParameter(string name, object value) => Put(Parameter.Key(name), value);
    }

    public class Parameter
    {
        private readonly Element _element;
        private readonly string _key;

        internal Parameter(Element element, string name)
        {
            _element = element;
            _key = Key(name);
        }

        internal static string Key(string name) => "p:" + name;

        private object Value => _element.State.TryGetValue(_key, out var value) ? value : null;

        /// <summary>
        /// These setters store any value and always return true, with no check of storage type or
        /// read-only state; Revit's Set fails on a read-only parameter or on a value of the wrong
        /// storage type.
        /// </summary>
        public bool Set(double value) => Store(value);
        public bool Set(int value) => Store(value);
        public bool Set(ElementId value) => Store(value);

        public double AsDouble() => Value switch
        {
            double d => d,
            int i => i,
            _ => 0
        };

        public string AsString() => Value as string;

        /// <summary>
        /// Gives the raw stored value in invariant culture, so a double 3.5 comes back as "3.5"
        /// with no units; Revit's AsValueString formats the value with the document's display
        /// units.
        /// </summary>
        public string AsValueString() => Value switch
        {
            null => null,
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            var other => other.ToString()
        };

        private bool Store(object value)
        {
            _element.Put(_key, value);
            return true;
        }
    }

    public enum BuiltInParameter
    {
        DOOR_HEIGHT,
        ELEM_REFERENCE_LEVEL_HEIGHT_TYPE,
        END_EXTENSION,
        FAMILY_TOP_LEVEL_OFFSET_PARAM,
        FAMILY_TOP_LEVEL_PARAM,
        FAMILY_WIDTH_PARAM,
        FASCIA_PROFILE,
        FLOOR_PARAM_IS_STRUCTURAL,
        GENERIC_HEIGHT,
        GENERIC_WIDTH,
        INSTANCE_HEAD_HEIGHT_PARAM,
        INSTANCE_STRUCT_USAGE_PARAM,
        ROOF_BASE_LEVEL_OFFSET_PARAM,
        START_EXTENSION,
        STRUCTURAL_BEAM_END0_EXTENSION,
        STRUCTURAL_BEAM_END1_EXTENSION,
        STRUCTURAL_BEND_DIR_ANGLE,
        STRUCTURAL_FRAMING_CUT_BACK_ENABLED,
        WALL_HEIGHT_TYPE,
        WALL_KEY_REF_PARAM,
        WINDOW_WIDTH,
        Y_JUSTIFICATION,
        Z_JUSTIFICATION
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point, double rotation)
        {
            Point = point;
            Rotation = rotation;
        }

        public XYZ Point { get; }
        public double Rotation { get; }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, string categoryName, string familyName, string name) : base(document, categoryName)
        {
            Put("family", familyName);
            Name = name;
            document.Add(this);
        }

        public string FamilyName => Get<string>("family") ?? string.Empty;

        public ElementType Duplicate(string name)
        {
            if (Document.Elements.OfType<ElementType>().Any(t => t.GetType() == GetType() && t.FamilyName == FamilyName && t.Name == name))
                throw new Exceptions.ArgumentException($"The name \"{name}\" is already in use.");
            var copy = (ElementType)MemberwiseClone();
            copy.State = new Dictionary<string, object>(State);
            copy.Name = name;
            return Document.Add(copy);
        }
    }

    public class Family : Element
    {
        internal Family(Document document, string name, string categoryName) : base(document, null)
        {
            Name = name;
            FamilyCategory = Category.Get(categoryName);
            document.Add(this);
        }

        public Category FamilyCategory { get; }
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Family family, string name)
            : base(family.Document, family.FamilyCategory.Name, family.Name, name)
        {
        }

        public bool IsActive => Get<bool>("active");

        public void Activate() => Put("active", true);
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(FamilySymbol symbol, Level level, Structure.StructuralType structuralType)
            : base(symbol.Document, symbol.Category.Name)
        {
            Put("type", symbol.Id);
            Put("level", level?.Id);
            Put("structuralType", structuralType);
            Name = symbol.Name;
        }

        public FamilySymbol Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;

        public bool rotate()
        {
            if (Location is LocationPoint point)
                ElementTransformUtils.RotateElement(Document, Id, Line.CreateBound(point.Point, point.Point + XYZ.BasisZ), Math.PI);
            return true;
        }
    }

    public class Level : Element
    {
        internal Level(Document document, string name, double elevation) : base(document, "Levels")
        {
            Name = name;
            Elevation = elevation;
            document.Add(this);
        }

        public double Elevation { get => Get<double>("elevation"); set => Put("elevation", value); }
    }

    public class Grid : Element
    {
        private Grid(Document document) : base(document, "Grids")
        {
        }

        public Curve Curve => Get<Curve>("curve");

        public static Grid Create(Document document, Line line)
        {
            var last = new FilteredElementCollector(document).OfClass(typeof(Grid)).LastOrDefault()?.Name;
            var grid = new Grid(document) { Name = NextName(last) };
            grid.Put("curve", line);
            return document.Add(grid);
        }

        // Revit names a new grid after the last one: 1 → 2, A → B.
        private static string NextName(string last)
        {
            if (string.IsNullOrEmpty(last))
                return "1";
            if (int.TryParse(last, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                return (number + 1).ToString(CultureInfo.InvariantCulture);
            char final = last[^1];
            return char.IsLetter(final) && final != 'Z' && final != 'z' ? last[..^1] + (char)(final + 1) : last + "1";
        }
    }

    public enum AttachmentLocation
    {
        Top
    }

    public enum WallLocationLine
    {
        CoreInterior
    }

    public class Wall : Element
    {
        private Wall(Document document) : base(document, "Walls")
        {
        }

        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            var wall = new Wall(document);
            wall.Put("curve", curve);
            wall.Put("type", wallTypeId);
            wall.Put("level", levelId);
            wall.Put("height", height);
            wall.Put("offset", offset);
            wall.Put("structural", structural);
            return document.Add(wall);
        }

        public void AddAttachment(ElementId targetId, AttachmentLocation attachmentLocation)
        {
            if (Document.GetElement(targetId) is not (RoofBase or Floor))
                throw new Exceptions.ArgumentException("The wall can only be attached to a roof or a floor.");
            Put("attach:" + attachmentLocation, GetAttachmentIds(attachmentLocation).Append(targetId).ToArray());
        }

        public IList<ElementId> GetAttachmentIds(AttachmentLocation attachmentLocation) =>
            Get<ElementId[]>("attach:" + attachmentLocation)?.ToList() ?? new List<ElementId>();
    }

    public class RoofBase : Element
    {
        internal RoofBase(Document document) : base(document, "Roofs")
        {
        }
    }

    public class ModelCurve
    {
        internal ModelCurve(int index)
        {
            Index = index;
        }

        internal int Index { get; }
    }

    public class ModelCurveArray
    {
        internal List<ModelCurve> Items { get; } = new List<ModelCurve>();

        public ModelCurveArrayIterator ForwardIterator() => new ModelCurveArrayIterator(Items);
    }

    public class ModelCurveArrayIterator : ArrayIterator<ModelCurve>
    {
        internal ModelCurveArrayIterator(IList<ModelCurve> items) : base(items)
        {
        }
    }

    public class FootPrintRoof : RoofBase
    {
        internal FootPrintRoof(Document document, IEnumerable<Curve> footPrint, Level level, RoofType roofType) : base(document)
        {
            Put("footprint", footPrint.ToArray());
            Put("type", roofType?.Id);
            Put("level", level.Id);
            Name = roofType?.Name;
            document.Add(this);
        }

        private Curve[] FootPrint => Get<Curve[]>("footprint");

        public void set_DefinesSlope(ModelCurve modelCurve, bool value) => Put("slopes:" + modelCurve.Index, value);

        public void set_SlopeAngle(ModelCurve modelCurve, double value) => Put("slope:" + modelCurve.Index, value);

        /// <summary>The roof's upper surface: the footprint raised by the slope of each slope-defining edge.</summary>
        public override GeometryElement get_Geometry(Options options)
        {
            var level = (Level)Document.GetElement(Get<ElementId>("level"));
            double baseZ = level.Elevation + get_Parameter(BuiltInParameter.ROOF_BASE_LEVEL_OFFSET_PARAM).AsDouble();
            var sloped = FootPrint
                .Select((curve, index) => (curve, index))
                .Where(x => Get<bool>("slopes:" + x.index))
                .Select(x => (x.curve, slope: Get<double>("slope:" + x.index)))
                .ToList();

            XYZ Raise(XYZ point)
            {
                double z = sloped.Count == 0
                    ? baseZ
                    : sloped.Min(s => baseZ + s.slope * DistanceInPlan(point, s.curve));
                return new XYZ(point.X, point.Y, z);
            }

            var points = FootPrint.Select(curve => Raise(curve.GetEndPoint(0))).ToList();
            return Solid.FromLoop(this, points).AsGeometry();
        }

        private static double DistanceInPlan(XYZ point, Curve edge)
        {
            XYZ start = edge.GetEndPoint(0);
            XYZ direction = new XYZ(edge.GetEndPoint(1).X - start.X, edge.GetEndPoint(1).Y - start.Y, 0).Normalize();
            XYZ offset = new XYZ(point.X - start.X, point.Y - start.Y, 0);
            return Math.Abs(offset.CrossProduct(direction).Z);
        }
    }

    public class Floor : Element
    {
        private Floor(Document document) : base(document, "Floors")
        {
        }

        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            var floor = new Floor(document);
            floor.Put("profile", profile.Select(loop => loop.ToArray()).ToArray());
            floor.Put("type", floorTypeId);
            floor.Put("level", levelId);
            return document.Add(floor);
        }

        /// <summary>The slab's top face at its level.</summary>
        public override GeometryElement get_Geometry(Options options)
        {
            // Only the first profile loop is used, flat at the level's elevation, as a single
            // face; Revit's floor geometry is a solid with thickness, and the other loops become
            // holes in it.
            double z = ((Level)Document.GetElement(Get<ElementId>("level"))).Elevation;
            var points = Get<Curve[][]>("profile")[0].Select(curve => curve.GetEndPoint(0)).Select(p => new XYZ(p.X, p.Y, z)).ToList();
            return Solid.FromLoop(this, points).AsGeometry();
        }
    }

    public class HostedSweep : Element
    {
        internal HostedSweep(ElementType type, Reference reference, string categoryName) : base(type.Document, categoryName)
        {
            Put("type", type.Id);
            Put("host", reference.ElementId);
            Put("curve", reference.Curve);
            Name = type.Name;
            Document.Add(this);
        }

        public double HorizontalOffset { get => Get<double>("horizontalOffset"); set => Put("horizontalOffset", value); }
    }

    public class SlabEdge : HostedSweep
    {
        internal SlabEdge(SlabEdgeType type, Reference reference) : base(type, reference, "Slab Edges")
        {
        }
    }

    public class WallType : ElementType
    {
        internal WallType(Document document, string familyName, string name, double width) : base(document, "Walls", familyName, name)
        {
            Put("width", width);
        }

        public double Width => Get<double>("width");
    }

    public class RoofType : ElementType
    {
        internal RoofType(Document document, string familyName, string name) : base(document, "Roofs", familyName, name)
        {
        }
    }

    public class FloorType : ElementType
    {
        internal FloorType(Document document, string familyName, string name, string categoryName = "Floors") : base(document, categoryName, familyName, name)
        {
        }
    }

    public class SlabEdgeType : ElementType
    {
        internal SlabEdgeType(Document document, string familyName, string name) : base(document, "Slab Edges", familyName, name)
        {
        }
    }

    public class View : Element
    {
        internal View(Document document, string name, XYZ origin) : base(document, "Views")
        {
            Name = name;
            Put("origin", origin);
            document.Add(this);
        }

        public XYZ Origin => Get<XYZ>("origin");

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

        internal virtual bool AcceptsCropNormal(XYZ normal) => false;
    }

    public class ViewPlan : View
    {
        internal ViewPlan(Document document, string name, XYZ origin) : base(document, name, origin)
        {
        }

        internal override bool AcceptsCropNormal(XYZ normal) => Math.Abs(normal.Z) > 1 - 1e-9;
    }

    public class ViewSection : View
    {
        internal ViewSection(Document document, string name, XYZ origin, XYZ viewDirection) : base(document, name, origin)
        {
            Put("direction", viewDirection.Normalize());
        }

        internal override bool AcceptsCropNormal(XYZ normal) =>
            Math.Abs(normal.DotProduct(Get<XYZ>("direction"))) > 1 - 1e-9;
    }

    public class ViewSheet : View
    {
        internal ViewSheet(Document document, string name) : base(document, name, new XYZ(0, 0, 0))
        {
        }
    }

    public class ViewCropRegionShapeManager
    {
        private readonly View _view;

        internal ViewCropRegionShapeManager(View view)
        {
            _view = view;
        }

        /// <summary>Sets the crop boundary; the loop must lie in the view's plane.</summary>
        public void SetCropShape(CurveLoop boundary)
        {
            // Only the plane through the first two curves is checked here; Revit also rejects a
            // boundary that is not a closed loop.
            var curves = boundary.ToArray();
            var first = curves[0].GetEndPoint(1) - curves[0].GetEndPoint(0);
            var second = curves[1].GetEndPoint(1) - curves[1].GetEndPoint(0);
            if (!_view.AcceptsCropNormal(first.CrossProduct(second).Normalize()))
                throw new Exceptions.ArgumentException("The boundary is not in the plane of the view.");
            _view.Put("crop", curves);
        }
    }

    public static class ElementTransformUtils
    {
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            var element = document.GetElement(elementToRotate);
            XYZ origin = axis.GetEndPoint(0);
            XYZ direction = axis.Direction;
            XYZ Turn(XYZ p)
            {
                // Rodrigues' rotation of p about the axis.
                XYZ v = p - origin;
                XYZ rotated = v * Math.Cos(angle) + direction.CrossProduct(v) * Math.Sin(angle)
                              + direction * (direction.DotProduct(v) * (1 - Math.Cos(angle)));
                return origin + rotated;
            }

            switch (element.Location)
            {
                case LocationPoint point:
                    element.Put("point", Turn(point.Point));
                    if (Math.Abs(Math.Abs(direction.Z) - 1) < 1e-9)
                        element.Put("rotation", NormalizeAngle(point.Rotation + angle * Math.Sign(direction.Z)));
                    break;
                case LocationCurve curve:
                    element.Put("curve", Line.CreateBound(Turn(curve.Curve.GetEndPoint(0)), Turn(curve.Curve.GetEndPoint(1))));
                    break;
            }
        }

        public static void MoveElements(Document document, ICollection<ElementId> elementsToMove, XYZ translation)
        {
            foreach (var element in elementsToMove.Select(document.GetElement))
            {
                switch (element.Location)
                {
                    case LocationPoint point:
                        element.Put("point", point.Point + translation);
                        break;
                    case LocationCurve curve:
                        element.Put("curve", Line.CreateBound(curve.Curve.GetEndPoint(0) + translation, curve.Curve.GetEndPoint(1) + translation));
                        break;
                }
            }
        }

        private static double NormalizeAngle(double angle)
        {
            double full = 2 * Math.PI;
            angle %= full;
            return angle < 0 ? angle + full : angle;
        }
    }

    public static class JoinGeometryUtils
    {
        public static void JoinGeometry(Document document, Element firstElement, Element secondElement)
        {
            // Only joining an element to itself is rejected, and the join is recorded on the first
            // element alone, so joining the same pair again just appends the id once more; Revit
            // throws when the two elements are already joined.
            if (firstElement.Id == secondElement.Id)
                throw new Exceptions.ArgumentException("An element cannot be joined to itself.");
            firstElement.Put("joined", (firstElement.Get<ElementId[]>("joined") ?? Array.Empty<ElementId>()).Append(secondElement.Id).ToArray());
        }
    }

    public enum CheckoutStatus
    {
        OwnedByOtherUser,
        NotOwned
    }

    public static class WorksharingUtils
    {
        /// <summary>
        /// Every element reads as not owned here; in a workshared Revit model this reports the
        /// element's actual ownership, including ownership by another user.
        /// </summary>
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId) => CheckoutStatus.NotOwned;
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class GutterType : ElementType
    {
        internal GutterType(Document document, string familyName, string name) : base(document, "Gutters", familyName, name)
        {
        }
    }

    public class FasciaType : ElementType
    {
        internal FasciaType(Document document, string familyName, string name) : base(document, "Fascias", familyName, name)
        {
        }
    }

    public class Gutter : HostedSweep
    {
        internal Gutter(GutterType type, Reference reference) : base(type, reference, "Gutters")
        {
        }
    }

    public class Fascia : HostedSweep
    {
        internal Fascia(FasciaType type, Reference reference) : base(type, reference, "Fascias")
        {
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural,
        Beam,
        Column,
        Footing,
        UnknownFraming
    }

    public enum StructuralInstanceUsage
    {
        Girder,
        Purlin,
        HorizontalBracing,
        TrussWeb
    }

    public enum ZJustification
    {
        Top,
        Origin,
        Bottom
    }

    public static class StructuralFramingUtils
    {
        /// <summary>
        /// Any end index is accepted and stored under its own key; Revit accepts only 0 or 1 and
        /// throws for other values.
        /// </summary>
        public static void DisallowJoinAtEnd(FamilyInstance familyInstance, int end) => familyInstance.Put("joinDisallowed:" + end, true);
    }
}
