// Stand-in for Revit's API (RevitAPI.dll): the geometry types this add-in calls, computing for real
// (vectors, bounded lines, planes, reflections, unit conversion). Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        internal double GetLength() => Math.Sqrt(DotProduct(this));

        public XYZ Normalize()
        {
            double length = GetLength();
            return length < 1e-12 ? new XYZ(0, 0, 0) : this / length;
        }

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        public XYZ CrossProduct(XYZ source) =>
            new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        public double AngleTo(XYZ source)
        {
            double lengths = GetLength() * source.GetLength();
            if (lengths < 1e-12)
                return 0;
            return Math.Acos(Math.Clamp(DotProduct(source) / lengths, -1, 1));
        }

        public static XYZ operator +(XYZ left, XYZ right) => new XYZ(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static XYZ operator -(XYZ left, XYZ right) => new XYZ(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        public static XYZ operator *(XYZ left, double value) => new XYZ(left.X * value, left.Y * value, left.Z * value);
        public static XYZ operator /(XYZ left, double value) => new XYZ(left.X / value, left.Y / value, left.Z / value);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public abstract class GeometryObject
    {
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        public abstract Curve CreateTransformed(Transform transform);
        public abstract IntersectionResult Project(XYZ point);
        public abstract CurveIntersectResult Intersect(Curve curve, CurveIntersectResultOption resultOption);
    }

    public class Line : Curve
    {
        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end)
        {
            _start = start;
            _end = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // The minimum length here is 1e-9 feet, far below Revit's short-curve tolerance, so
            // lines that Revit rejects as too short are created here.
            if ((endpoint2 - endpoint1).GetLength() < 1e-9)
                throw new Exceptions.ArgumentsInconsistentException("The curve is too short.");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Direction => (_end - _start).Normalize();

        public override double Length => (_end - _start).GetLength();

        public override XYZ GetEndPoint(int index) => index switch
        {
            0 => _start,
            1 => _end,
            _ => throw new System.ArgumentOutOfRangeException(nameof(index)),
        };

        public override Curve CreateTransformed(Transform transform) =>
            new Line(transform.OfPoint(_start), transform.OfPoint(_end));

        public override IntersectionResult Project(XYZ point)
        {
            XYZ vector = _end - _start;
            double t = Math.Clamp((point - _start).DotProduct(vector) / vector.DotProduct(vector), 0, 1);
            XYZ projected = _start + vector * t;
            return new IntersectionResult(projected);
        }

        public override CurveIntersectResult Intersect(Curve curve, CurveIntersectResultOption resultOption)
        {
            const double tolerance = 1e-6;
            XYZ p = _start, q = curve.GetEndPoint(0);
            XYZ r = _end - _start, s = curve.GetEndPoint(1) - q;
            XYZ cross = r.CrossProduct(s);
            double crossLength2 = cross.DotProduct(cross);
            var overlaps = new List<CurveOverlapPoint>();

            if (crossLength2 < 1e-18)
            {
                // Parallel: they share points only when collinear and overlapping.
                XYZ offset = q - p;
                if (offset.CrossProduct(r).GetLength() / r.GetLength() > tolerance)
                    return CurveIntersectResult.Disjoint();
                double rr = r.DotProduct(r);
                double t0 = offset.DotProduct(r) / rr;
                double t1 = (offset + s).DotProduct(r) / rr;
                double start = Math.Max(0, Math.Min(t0, t1));
                double end = Math.Min(1, Math.Max(t0, t1));
                if (start > end + tolerance / r.GetLength())
                    return CurveIntersectResult.Disjoint();
                overlaps.Add(new CurveOverlapPoint(p + r * start));
                if (end - start > 1e-12)
                    overlaps.Add(new CurveOverlapPoint(p + r * end));
                return new CurveIntersectResult(SetComparisonResult.Overlap, overlaps);
            }

            XYZ qp = q - p;
            double tThis = qp.CrossProduct(s).DotProduct(cross) / crossLength2;
            double tOther = qp.CrossProduct(r).DotProduct(cross) / crossLength2;
            XYZ onThis = p + r * tThis;
            XYZ onOther = q + s * tOther;
            double slackThis = tolerance / r.GetLength();
            double slackOther = tolerance / s.GetLength();
            if ((onThis - onOther).GetLength() > tolerance
                || tThis < -slackThis || tThis > 1 + slackThis
                || tOther < -slackOther || tOther > 1 + slackOther)
            {
                return CurveIntersectResult.Disjoint();
            }

            overlaps.Add(new CurveOverlapPoint(onThis));
            return new CurveIntersectResult(SetComparisonResult.Overlap, overlaps);
        }
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point)
        {
            XYZPoint = point;
        }

        public XYZ XYZPoint { get; }
    }

    public enum CurveIntersectResultOption
    {
        Simple,
        Detailed
    }

    public enum SetComparisonResult
    {
        Disjoint,
        Overlap
    }

    public class CurveOverlapPoint
    {
        internal CurveOverlapPoint(XYZ point)
        {
            Point = point;
        }

        public XYZ Point { get; }
    }

    public class CurveIntersectResult
    {
        private readonly IList<CurveOverlapPoint> _overlaps;

        internal CurveIntersectResult(SetComparisonResult result, IList<CurveOverlapPoint> overlaps)
        {
            Result = result;
            _overlaps = overlaps;
        }

        internal static CurveIntersectResult Disjoint() =>
            new CurveIntersectResult(SetComparisonResult.Disjoint, new List<CurveOverlapPoint>());

        public SetComparisonResult Result { get; }

        public IList<CurveOverlapPoint> GetOverlaps() => _overlaps;
    }

    public class Plane : GeometryObject
    {
        private Plane(XYZ origin, XYZ normal)
        {
            Origin = origin;
            Normal = normal;
        }

        internal XYZ Origin { get; }
        internal XYZ Normal { get; }

        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3)
        {
            XYZ normal = (point2 - point1).CrossProduct(point3 - point1);
            if (normal.GetLength() < 1e-12)
                throw new Exceptions.ArgumentsInconsistentException("The points are collinear.");
            return new Plane(point1, normal.Normalize());
        }
    }

    public class Transform
    {
        private readonly Func<XYZ, XYZ> _map;

        private Transform(Func<XYZ, XYZ> map)
        {
            _map = map;
        }

        public static Transform CreateReflection(Plane plane) =>
            new Transform(point => point - plane.Normal * (2 * (point - plane.Origin).DotProduct(plane.Normal)));

        internal XYZ OfPoint(XYZ point) => _map(point);
    }

    public class ForgeTypeId
    {
        internal ForgeTypeId(double unitsPerFoot)
        {
            UnitsPerFoot = unitsPerFoot;
        }

        internal double UnitsPerFoot { get; }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId(304.8);
    }

    public static class UnitUtils
    {
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / unitTypeId.UnitsPerFoot;

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * unitTypeId.UnitsPerFoot;
    }
}

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();

        /// <summary>
        /// Curves are added without checking that each one starts where the previous one ends;
        /// Revit's CurveLoop throws when a curve is not contiguous with the loop.
        /// </summary>
        public void Append(Curve curve) => _curves.Add(curve);

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var curve in curves)
                loop.Append(curve);
            return loop;
        }

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray
    {
        internal List<Curve> Items { get; } = new List<Curve>();

        public void Append(Curve item) => Items.Add(item);
    }

    public class Options
    {
        /// <summary>
        /// ComputeReferences has no effect here, because every Edge is built with a Reference;
        /// Revit leaves geometry references null unless this is true.
        /// </summary>
        public bool ComputeReferences { get; set; }
    }

    /// <summary>Points at an edge of an element's geometry.</summary>
    public class Reference
    {
        internal Reference(ElementId elementId, Curve curve)
        {
            ElementId = elementId;
            Curve = curve;
        }

        internal ElementId ElementId { get; }
        internal Curve Curve { get; }
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly IList<GeometryObject> _objects;

        internal GeometryElement(IList<GeometryObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        /// <summary>
        /// Always empty here, whereas in Revit an instance's SymbolGeometry holds its family's
        /// geometry.
        /// </summary>
        public GeometryElement SymbolGeometry { get; } = new GeometryElement(new List<GeometryObject>());
    }

    public class Face
    {
        internal Face(IList<XYZ> loop)
        {
            XYZ sum = new XYZ(0, 0, 0);
            for (int i = 0; i < loop.Count; i++)
                sum += loop[i].CrossProduct(loop[(i + 1) % loop.Count]);
            Area = sum.GetLength() / 2;
        }

        public double Area { get; }
    }

    public class Edge
    {
        private readonly Line _line;

        internal Edge(Element owner, Line line)
        {
            _line = line;
            Reference = new Reference(owner.Id, line);
        }

        public Curve AsCurve() => _line;

        public Reference Reference { get; }
    }

    /// <summary>A planar face bounded by straight edges: all the geometry this stand-in gives a roof or a slab.</summary>
    public class Solid : GeometryObject
    {
        private Solid(IList<Face> faces, IList<Edge> edges)
        {
            Faces = new FaceArray(faces);
            Edges = new EdgeArray(edges);
        }

        public FaceArray Faces { get; }
        public EdgeArray Edges { get; }

        internal static Solid FromLoop(Element owner, IList<XYZ> loop)
        {
            var edges = loop.Select((point, i) => new Edge(owner, Line.CreateBound(point, loop[(i + 1) % loop.Count]))).ToList();
            return new Solid(new List<Face> { new Face(loop) }, edges);
        }

        internal GeometryElement AsGeometry() => new GeometryElement(new List<GeometryObject> { this });
    }

    public class FaceArray
    {
        private readonly IList<Face> _faces;

        internal FaceArray(IList<Face> faces)
        {
            _faces = faces;
        }

        public int Size => _faces.Count;

        public FaceArrayIterator ForwardIterator() => new FaceArrayIterator(_faces);
    }

    public class EdgeArray
    {
        private readonly IList<Edge> _edges;

        internal EdgeArray(IList<Edge> edges)
        {
            _edges = edges;
        }

        public EdgeArrayIterator ForwardIterator() => new EdgeArrayIterator(_edges);
    }

    public abstract class ArrayIterator<T>
    {
        private readonly IList<T> _items;
        private int _index = -1;

        internal ArrayIterator(IList<T> items)
        {
            _items = items;
        }

        public void Reset() => _index = -1;

        public bool MoveNext() => ++_index < _items.Count;

        public object Current => _items[_index];
    }

    public class FaceArrayIterator : ArrayIterator<Face>
    {
        internal FaceArrayIterator(IList<Face> items) : base(items)
        {
        }
    }

    public class EdgeArrayIterator : ArrayIterator<Edge>
    {
        internal EdgeArrayIterator(IList<Edge> items) : base(items)
        {
        }
    }
}
