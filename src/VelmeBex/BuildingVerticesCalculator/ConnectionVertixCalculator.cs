/*
 * Derives per-column knee and apex points from column and beam location data. Each knee method
 * snaps a vertical probe at the first column's offset face into the X plane of one sloped beam
 * line. It then intersects the probe with that line after ExtendFromBothEnds(5000) and applies the
 * resulting height to every column. The apex method intersects the two extended slopes once and
 * reuses that point for each column's X.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex.BuildingVerticesCalculator
{
    class ConnectionVertixCalculator
    {
        private (Level, Level, Level, Level) _Levels;
        /// <summary>
        /// Item1 feeds the north knee and apex X, Item2 the south knee, and half of Item3 is the Y
        /// offset from those points.
        /// </summary>
        private List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        /// <summary>
        /// Only the first entry is read; Item1 sets the south knee, Item2 the north knee, and both
        /// together the apex.
        /// </summary>
        private List<Tuple<Line, Line, double, double>> VerticalBeamLocation = new List<Tuple<Line, Line, double, double>>();
        private List<Tuple<XYZ, XYZ, string>> VerticalGridLines = new List<Tuple<XYZ, XYZ, string>>();


        public ConnectionVertixCalculator(List<Tuple<XYZ, XYZ, double, double>> verticalColumnLocation,
            List<Tuple<Line, Line, double, double>> verticalBeamLocation,
            List<Tuple<XYZ, XYZ, string>> verticalGridLines, (Level, Level, Level, Level) levels)
        {
            this.VerticalColumnLocation = verticalColumnLocation;
            this.VerticalBeamLocation = verticalBeamLocation;
            this.VerticalGridLines = verticalGridLines;
            _Levels = levels;
        }


        public List<XYZ> GetSouthKneeLocations()
        {

            List<XYZ> verticessouthknee = new List<XYZ>();

            var num = VerticalColumnLocation.Count;
            // Needs at least one column and one beam entry; the probe starts half of Item3 in
            // negative Y from the first column's Item2.
            var x1 = VerticalColumnLocation.FirstOrDefault().Item2 - XYZ.BasisY * VerticalColumnLocation.FirstOrDefault().Item3/2;

            var verticalLine = Line.CreateBound(x1, x1 + XYZ.BasisZ * (_Levels.Item1.Elevation.ConvertToMM() + 5000));
            var datumnLine = VerticalBeamLocation.FirstOrDefault().Item1;
            // Moving the probe into the beam line's X plane keeps the two lines from being skew,
            // so they can intersect.
            AlignLineToInX(datumnLine, ref verticalLine);
            var extendeddatumnline = datumnLine.ExtendFromBothEnds(5000);

            var kneePoint = extendeddatumnline.GetFirstIntersectionPoint(verticalLine);

            // With no intersection kneeZ is 0, leaving each knee at its column point's height.
            double kneeZ = kneePoint?.Z ?? default;


            for (int i = 0; i < num; i++)
            {
                var x = VerticalColumnLocation[i].Item2 - XYZ.BasisY * (VerticalColumnLocation[i].Item3 / 2);
                // kneeZ is added to the point's own Z, not substituted: a point at Z 200 with
                // kneeZ 3000 ends at 3200.
                verticessouthknee.Add(x + XYZ.BasisZ * kneeZ);
            }

            return verticessouthknee;
        }


        public List<XYZ> GetNorthKneeLocations()
        {

            List<XYZ> verticesnorthknee = new List<XYZ>();

            var num = VerticalColumnLocation.Count;
            // Mirror of the south case: start from Item1, move half of Item3 in positive Y, and
            // intersect with the second beam line.
            var x1 = VerticalColumnLocation.FirstOrDefault().Item1 + XYZ.BasisY * VerticalColumnLocation.FirstOrDefault().Item3 / 2;

            var verticalLine = Line.CreateBound(x1, x1 + XYZ.BasisZ * (_Levels.Item1.Elevation.ConvertToMM() + 5000));
            var datumnLine = VerticalBeamLocation.FirstOrDefault().Item2;
            AlignLineToInX(datumnLine, ref verticalLine);
            var extendeddatumnline = datumnLine.ExtendFromBothEnds(5000);

            var kneePoint = extendeddatumnline.GetFirstIntersectionPoint(verticalLine);

            double kneeZ = kneePoint?.Z ?? default;

            for (int i = 0; i < num; i++)
            {
                var x = VerticalColumnLocation[i].Item1 + XYZ.BasisY * VerticalColumnLocation[i].Item3 / 2;
                verticesnorthknee.Add(x + XYZ.BasisZ * kneeZ);
            }

            return verticesnorthknee;
        }

        public List<XYZ> GetApexLocations()
        {
            List<XYZ> apexVertices = new List<XYZ>();

            var numColumns = VerticalColumnLocation.Count;

            // Lines representing the roof slopes
            var slopeLine1 = VerticalBeamLocation.FirstOrDefault().Item1;
            var slopeLine2 = VerticalBeamLocation.FirstOrDefault().Item2;

            var extendedSlope1 = slopeLine1.ExtendFromBothEnds(5000);
            var extendedSlope2 = slopeLine2.ExtendFromBothEnds(5000);

            // If the slopes do not meet, every apex point gets Y and Z of 0.
            var apexPoint = extendedSlope1.GetFirstIntersectionPoint(extendedSlope2) ?? new XYZ(0, 0, 0);

            // Set the Y and Z coordinates for all apex points to those of the intersection
            for (int i = 0; i < numColumns; i++)
            {
                var x = VerticalColumnLocation[i].Item1; // X from column
                apexVertices.Add(new XYZ(x.X, apexPoint.Y, apexPoint.Z));
            }

            return apexVertices;
        }

        /// <summary>
        /// Sets both endpoints' X to the datum's start X, keeping Y and Z: a probe from (120, 50,
        /// 0) to (120, 50, 8000) against a datum starting at X 0 becomes (0, 50, 0) to (0, 50,
        /// 8000).
        /// </summary>
        private void AlignLineToInX(Line datumn, ref Line toBeAligned)
        {
            var xDatum = datumn.GetEndPoint(0).X;

            var start = toBeAligned.GetEndPoint(0);
            var end = toBeAligned.GetEndPoint(1);

            toBeAligned = Line.CreateBound(new XYZ(xDatum, start.Y, start.Z), new XYZ(xDatum, end.Y, end.Z));

        }
    }
}
