using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace VelmeBex
{
    /// <summary>
    /// Extension methods for computing intersection points between Revit Curves.
    /// </summary>
    public static class CurveIntersectionExtensions
    {
        /// <summary>
        /// First intersection point between two Revit curves.
        /// Returns <c>null</c> when the curves are disjoint or no overlap point is reported.
        /// </summary>
        /// <param name="curve">First curve.</param>
        /// <param name="other">Second curve.</param>
        /// <returns>Intersection point, or <c>null</c>.</returns>
        public static XYZ? GetFirstIntersectionPoint(this Curve curve, Curve other)
        {
            // Detailed is requested so that the result carries overlap points; without it
            // GetOverlaps would have nothing to read.
            var result = curve.Intersect(other, CurveIntersectResultOption.Detailed);

            if (result.Result == SetComparisonResult.Disjoint)
                return null;

            IList<CurveOverlapPoint>? overlapPoints = result.GetOverlaps();

            // A non-disjoint result can still report no overlap points, so null and empty both
            // mean "no point".
            if (overlapPoints is null || overlapPoints.Count == 0)
                return null;

            // Only the first overlap point is returned; any further points are ignored.
            return overlapPoints[0].Point;
        }
    }
}
