/*
 * Places vertical girt-blocking members between neighbouring columns. Both public methods split
 * each column-to-column X span into equal steps no longer than the blocking spacing. They put a
 * member at every interior step, offset in Y by half the column's Item3 on each side. One method
 * returns bare point pairs, while the other stacks trimmed lines on the north and south faces
 * between successive girt heights, from 0 up to the knee or apex level. Columns must be ordered by
 * increasing X, or a span yields nothing.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex.BuildingVerticesCalculator
{
    internal class GirtBlockingVertixCalculator
    {

        private double GirtBlockingSpacing { get; set; }

        private double KneeLevel { get; set; }

        /// <summary>
        /// Half of this is cut from each girt-side end of a blocking line so it stops at the girt's
        /// face.
        /// </summary>
        private double GirtWidth { get; set; }

        private double ApexLevel { get; set; }

        /// <summary>
        /// Selects the top of the blocking stack: knee level on both faces when true, otherwise
        /// apex level on the north face and knee level on the south.
        /// </summary>
        private bool IsGable { get; set; }

        private List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();

        public GirtBlockingVertixCalculator(List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation,
           double mmKneeLevel, double mmApexLevel, double GirtBlockingSpacing, bool IsGable, double GirtWidth)
        {
            this.VerticalColumnLocation = VerticalColumnLocation;
            this.KneeLevel = mmKneeLevel;
            this.ApexLevel = mmApexLevel;
            this.GirtBlockingSpacing = GirtBlockingSpacing;
            this.IsGable = IsGable;
            this.GirtWidth = GirtWidth;
        }


        public List<(XYZ start, XYZ end)> GetGirtBlockingVertix()
        {
            List<(XYZ start, XYZ end)> vertices = new List<(XYZ start, XYZ end)>();

            // Example: columns 6000 apart with spacing 2500 give ceil(2.4) = 3 parts of 2000, so
            // members at 2000 and 4000; the columns themselves get none.
            for (int i = 0; i < VerticalColumnLocation.Count - 1; i++)
            {
                // Only the left column of each pair supplies Y, Z and the Item3 offset; the right
                // column contributes just its X.
                XYZ point1 = VerticalColumnLocation[i].Item1;
                XYZ point2 = VerticalColumnLocation[i + 1].Item1;

                // Calculate the distance between the two points along the X-axis
                var distance = point2.X - point1.X;

                // Calculate the number of intermediate points needed
                var numIntermediatePoints = Math.Ceiling(distance / GirtBlockingSpacing);

                // Calculate the step value for interpolation
                var step = distance / numIntermediatePoints;

                // Generate points
                for (double j = 1; j < numIntermediatePoints; j++)
                {
                    // Interpolate X coordinates linearly
                    vertices.Add(
                        (VerticalColumnLocation[i].Item1 + XYZ.BasisX * step * j + XYZ.BasisY * VerticalColumnLocation[i].Item3 / 2,
                        VerticalColumnLocation[i].Item2 + XYZ.BasisX * step * j - XYZ.BasisY * VerticalColumnLocation[i].Item3 / 2));


                }
            }
            return vertices;
        }

        /// <summary>
        /// Throws KeyNotFoundException if North or South is missing; each face yields one line per
        /// interior X step per gap between consecutive heights.
        /// </summary>
        public (List<Line> linesOnNorthFace, List<Line> linesOnSouthFace) GetGirtBlockingVertixLines(Dictionary<ShedFaceType, List<Line>> faceWithGirts)
        {
            var northGirts = faceWithGirts[ShedFaceType.North];
            var southGirts = faceWithGirts[ShedFaceType.South];

            // Group Z-values by their key and select the key values
            var grpNorthGirtsByZHeight = northGirts.GroupBy(x => x.GetEndPoint(0).Z).OrderBy(x => x.Key).Select(x => x.Key).ToList();
            var grpSouthGirtsByZHeight = southGirts.GroupBy(x => x.GetEndPoint(0).Z).OrderBy(x => x.Key).Select(x => x.Key).ToList();

            // Check and add last Z-value if not equal to KneeLevel or ApexLevel
            if (IsGable)
            {
                // The top level is appended only when the highest girt is not already at it.
                if (grpNorthGirtsByZHeight.LastOrDefault() != KneeLevel)
                {
                    grpNorthGirtsByZHeight.Add(KneeLevel);
                }
                if (grpSouthGirtsByZHeight.LastOrDefault() != KneeLevel)
                {
                    grpSouthGirtsByZHeight.Add(KneeLevel);
                }
            }
            else
            {
                if (grpNorthGirtsByZHeight.LastOrDefault() != ApexLevel)
                {
                    grpNorthGirtsByZHeight.Add(ApexLevel);
                }
                if (grpSouthGirtsByZHeight.LastOrDefault() != KneeLevel)
                {
                    grpSouthGirtsByZHeight.Add(KneeLevel);
                }
            }

            // Prepending 0 makes the first gap start at base height; girts at 1200 and 2400 with
            // knee 3000 give heights 0, 1200, 2400, 3000 and three lines per position.
            grpNorthGirtsByZHeight.Insert(0, 0);
            grpSouthGirtsByZHeight.Insert(0, 0);

            List<Line> linesOnNorthFace = new List<Line>();
            List<Line> linesOnSouthFace = new List<Line>();


            for (int i = 0; i < VerticalColumnLocation.Count - 1; i++)
            {
                XYZ point1 = VerticalColumnLocation[i].Item1;
                XYZ point2 = VerticalColumnLocation[i + 1].Item1;

                // Calculate the distance between the two points along the X-axis
                var distance = point2.X - point1.X;

                // Calculate the number of intermediate points needed to divide the span by multiple spacing and generating more blocking beams
                var numIntermediatePoints = Math.Ceiling(distance / GirtBlockingSpacing);

                // Divide it by spacing again to evenly divide the space among the blocking beams
                var step = distance / numIntermediatePoints;

                // Generate points
                for (double j = 1; j < numIntermediatePoints; j++)
                {
                    for (int k = 0; k < grpNorthGirtsByZHeight.Count - 1; k++)
                    {

                        var northPoint1 = VerticalColumnLocation[i].Item1 + (XYZ.BasisX * step) * j + XYZ.BasisY * (VerticalColumnLocation[i].Item3 / 2) + XYZ.BasisZ * grpNorthGirtsByZHeight[k];
                        var northPoint2 = new XYZ(northPoint1.X, northPoint1.Y, grpNorthGirtsByZHeight[k + 1]);

                        linesOnNorthFace.Add(GetLineOnFaceOfGirt(Line.CreateBound(northPoint1, northPoint2), k, grpNorthGirtsByZHeight.Count));
                    }

                    for (int m = 0; m < grpSouthGirtsByZHeight.Count - 1; m++)
                    {

                        // South lines mirror the north ones from Item2 with the Y offset negated,
                        // using their own height list, so the two faces can differ in count.
                        var southPoint1 = VerticalColumnLocation[i].Item2 + XYZ.BasisX * step * j - XYZ.BasisY * (VerticalColumnLocation[i].Item3 / 2) + XYZ.BasisZ * grpSouthGirtsByZHeight[m];
                        var southPoint2 = new XYZ(southPoint1.X, southPoint1.Y, grpSouthGirtsByZHeight[m + 1]);


                        linesOnSouthFace.Add(GetLineOnFaceOfGirt(Line.CreateBound(southPoint1, southPoint2), m, grpSouthGirtsByZHeight.Count));

                    }
                }


            }

            return (linesOnNorthFace, linesOnSouthFace);
        }

        /// <summary>
        /// Trims GirtWidth/2 off each end that meets a girt: the first segment keeps its start and
        /// the last (index count - 2) keeps its end. Heights 0, 1200, 2400, 3000 with GirtWidth 100
        /// give 0–1150, 1250–2350 and 2450–3000.
        /// </summary>
        private Line GetLineOnFaceOfGirt(Line line, int i, int count)
        {
            var direction = line.Direction.Normalize();
            var start = line.GetEndPoint(0);
            var end = line.GetEndPoint(1);

            var p1 = i == 0 ? start : start + direction * GirtWidth / 2;
            var p2 = i == count - 2 ? end : end - direction * GirtWidth / 2;
            return Line.CreateBound(p1, p2);
        }
    }
}
