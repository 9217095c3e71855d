/*
 * Computes girt centerlines as Revit lines for the four walls of a shed, keyed by wall face. The
 * constructor copies the spacing and placement settings, sorts the rafter list by X, and computes
 * the shared list of girt heights once. GetGirtsLines then sends each face to a per-face method
 * that uses those heights. The long-wall methods split each height into segments between sorted
 * column edges and opening jambs. The end-wall methods split it at opening jambs and then trim
 * each segment against the underside of the first or last rafter pair.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex
{
    class GirtVertexCalculator
    {
        /// <summary>
        /// Rafter pairs per frame: Item1 and Item2 are the two rafter lines, and Item3 is the depth
        /// used to find their underside; Item4 is not read here. The constructor replaces this list
        /// with a copy sorted by the X of Item1's start point, so the first entry feeds the west
        /// wall and the last entry the east wall.
        /// </summary>
        List<Tuple<Line, Line, double, double>> VerticalBeamLocation = new List<Tuple<Line, Line, double, double>>();
        /// <summary>
        /// Column positions per frame: Item1 is the point used for the north wall and Item2 the
        /// point for the south wall. Item3 is the extent along Y and Item4 the extent along X, and
        /// each is halved to reach a face. This list is kept as given, not sorted, so its first and
        /// last entries serve as the west and east end frames.
        /// </summary>
        private List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        /// <summary>
        /// Result store filled by GetGirtsLines. It persists between calls, so a second call adds
        /// keys already present and Dictionary.Add throws; call it once per instance.
        /// </summary>
        Dictionary<ShedFaceType, List<Line>> Location_GirtsLinesDic = new Dictionary<ShedFaceType, List<Line>>();
        private List<ShedFace> shedFaces
        {
            get; set;
        }

        /// <summary>
        /// Extra offset away from the columns, applied to the girt line when girts sit outside the
        /// columns rather than between them.
        /// </summary>
        double GirtHeight
        {
            get; set;
        }

        /// <summary>
        /// Full girt depth in Z. Half of it is used to trim end-wall girts so that their top edge
        /// meets the rafter underside.
        /// </summary>
        double GirtTotalWidth
        {
            get; set;
        }
        bool IsGable = false;
        double GirtEndGap_Lap
        {
            get; set;
        }
        double BottomSpacing
        {
            get; set;
        }
        double TopSpacing
        {
            get; set;
        }
        double GirtSpacing
        {
            get; set;
        }
        double Girt1_2_Spacing
        {
            get; set;
        }
        /// <summary>
        /// When true, girt lines sit on the column face itself, whatever the over-side and over-end
        /// flags say.
        /// </summary>
        bool IsBetColumn
        {
            get; set;
        }
        bool IsOverSideColumns
        {
            get; set;
        }
        bool IsOverEndColumns
        {
            get; set;
        }
        /// <summary>
        /// Chooses fixed-step spacing (true) or evenly divided spacing between the second girt and
        /// the top girt (false) in GetZstations.
        /// </summary>
        bool IsPrecise { get; set; }
        double mmKneeLevel
        {
            get; set;
        }
        double mmApexLevel
        {
            get; set;
        }

        /// <summary>
        /// Girt heights in ascending order, computed once in the constructor and shared by all four
        /// wall methods; the south wall uses only the heights below knee level.
        /// </summary>
        List<double> Zstations;

        public GirtVertexCalculator(List<ShedFace> shedFaces, Girts girts, List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation, double mmKneeLevel, double mmApexLevel, double GirtHeight, List<Tuple<Line, Line, double, double>> VerticalBeamLocation, bool IsGable, double GirtTotalWidth)
        {
            this.VerticalColumnLocation = VerticalColumnLocation;
            this.shedFaces = shedFaces;
            this.mmKneeLevel = mmKneeLevel;
            this.mmApexLevel = mmApexLevel;
            // Sorting here lets GetWestGirts and GetEastGirts take the lowest-X and highest-X
            // rafter pairs through FirstOrDefault and LastOrDefault.
            this.VerticalBeamLocation = VerticalBeamLocation.OrderBy(x => x.Item1.GetEndPoint(0).X).ToList();
            this.GirtEndGap_Lap = girts.GirtEndGap_Lap;
            this.BottomSpacing = girts.BottomSpacing;
            this.TopSpacing = girts.TopSpacing;
            this.GirtSpacing = girts.GirtSpacing;
            this.Girt1_2_Spacing = girts.Girt1_2_Spacing;
            IsBetColumn = girts.IsBetColumns;
            IsOverSideColumns = girts.IsOverSide;
            IsOverEndColumns = girts.IsOverEnd;
            IsPrecise = girts.IsPrecise;
            this.GirtTotalWidth = GirtTotalWidth;
            this.GirtHeight = GirtHeight;
            this.IsGable = IsGable;
            // Must run after every spacing field and flag above is set, because GetZstations reads
            // them.
            Zstations = GetZstations();
        }

        /// <summary>
        /// Builds one list of girt lines per face in shedFaces and passes each face its own
        /// openings. Any other face type is skipped, and two faces of the same type make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<ShedFaceType, List<Line>> GetGirtsLines()
        {
            foreach (var shedFace in shedFaces)
            {
                switch (shedFace.shedFaceType)
                {
                    case ShedFaceType.North:
                        Location_GirtsLinesDic.Add(ShedFaceType.North, GetNorthGirts(shedFace.openingList)); break;
                    case ShedFaceType.South:
                        Location_GirtsLinesDic.Add(ShedFaceType.South, GetSouthGirts(shedFace.openingList)); break;
                    case ShedFaceType.East:
                        Location_GirtsLinesDic.Add(ShedFaceType.East, GetEastGirts(shedFace.openingList)); break;
                    case ShedFaceType.West:
                        Location_GirtsLinesDic.Add(ShedFaceType.West, GetWestGirts(shedFace.openingList)); break;
                }
            }
            return Location_GirtsLinesDic;
        }
        /// <summary>
        /// Returns the girt heights. Gable sheds stop at knee level and other sheds at apex level.
        /// Both modes place the first girt at BottomSpacing and the second girt Girt1_2_Spacing
        /// above it.
        /// </summary>
        List<double> GetZstations()
        {
            double totalHeight;
            if (IsGable)
                totalHeight = mmKneeLevel;
            else
                totalHeight = mmApexLevel;
            List<double> ZList = new List<double>();
            if (IsPrecise)
            {
                ZList.Add(BottomSpacing);
                ZList.Add(BottomSpacing + Girt1_2_Spacing);
                // Fixed step example: BottomSpacing 200, Girt1_2_Spacing 500, GirtSpacing 1500 and
                // height 6000 give 200, 700, 2200, 3700 and 5200; 6700 is left out because it is
                // not below 6000. In this mode TopSpacing is not used.
                for (double j = BottomSpacing + Girt1_2_Spacing + GirtSpacing; j < totalHeight; j = j + GirtSpacing)
                    ZList.Add(j);
            }
            else
            {
                ZList.Add(BottomSpacing);
                ZList.Add(BottomSpacing + Girt1_2_Spacing);
                // The top girt sits TopSpacing below the height. The depth left between the second
                // girt and the top girt is split into equal bays.
                ZList.Add(totalHeight - TopSpacing);
                double iGirtCount = 1;
                double sumDepthapproxGirts = totalHeight - TopSpacing - BottomSpacing - Girt1_2_Spacing;
                // Finds the fewest bays whose size is at most GirtSpacing. Multiplying by the old
                // count and dividing by the new one keeps the value equal to depth / count. E.g.
                // depth 6000-300-200-500 = 5000 with GirtSpacing 1500 tries 5000, 2500 and 1666.7,
                // then stops at 1250 with 4 bays. If the depth is already at most GirtSpacing, the
                // count stays 1 and no intermediate girt is added.
                while (sumDepthapproxGirts > GirtSpacing)
                {
                    sumDepthapproxGirts = sumDepthapproxGirts * iGirtCount;
                    iGirtCount = iGirtCount + 1;
                    sumDepthapproxGirts = sumDepthapproxGirts / iGirtCount;
                }
                // Restores the full depth so the intermediate heights below come out depth / count
                // apart.
                sumDepthapproxGirts = sumDepthapproxGirts * iGirtCount;
                // Only count minus one intermediate girts are added, because the last bay ends at
                // the top girt already in the list. In the example these are 1950, 3200 and 4450,
                // giving 200, 700, 1950, 3200, 4450 and 5700 after sorting.
                for (int i = 0; i < iGirtCount - 1; i++)
                {
                    ZList.Add(BottomSpacing + Girt1_2_Spacing + (i + 1) * sumDepthapproxGirts / iGirtCount);
                }
            }
            // Sorting is needed because the top girt was added before the intermediate girts.
            ZList = ZList.OrderBy(x => x).ToList();
            return ZList;
        }


        /// <summary>
        /// Builds north-wall girt segments along X at every girt height, cut at column edges and at
        /// the jambs of openings that span that height.
        /// </summary>
        List<Line> GetNorthGirts(List<OpeningInfo> openingInfos)
        {
            var Elevation_GirtLines = new List<Line>();
            // X extent of each column as (min X, max X). A segment that matches one of these
            // exactly would run through a column and is skipped below.
            List<Tuple<double, double>> columnLines = new List<Tuple<double, double>>();
            VerticalColumnLocation.ForEach(x =>
            {
                XYZ ptXRight = x.Item1 - XYZ.BasisX * (x.Item4 / 2d);
                XYZ ptXLeft = x.Item1 + XYZ.BasisX * (x.Item4 / 2d);
                columnLines.Add(Tuple.Create(ptXRight.X, ptXLeft.X));
            });
            List<XYZ> pts = new List<XYZ>();
            // Over the side columns, only the outer faces of the first and last listed columns are
            // break points, so girts run past the interior columns. Otherwise both faces of every
            // column are break points.
            if (IsOverSideColumns)
            {
                pts.Add(VerticalColumnLocation.FirstOrDefault().Item1 - XYZ.BasisX * (VerticalColumnLocation.FirstOrDefault().Item4 / 2d));
                pts.Add(VerticalColumnLocation.LastOrDefault().Item1 + XYZ.BasisX * (VerticalColumnLocation.LastOrDefault().Item4 / 2d));
            }
            else
            {
                pts.AddRange(VerticalColumnLocation.Select(x => x.Item1 + XYZ.BasisX * (x.Item4 / 2d)));
                pts.AddRange(VerticalColumnLocation.Select(x => x.Item1 - XYZ.BasisX * (x.Item4 / 2d)));
            }
            openingInfos.ForEach(o =>
            {
                pts.Add(o.p1);
                pts.Add(o.p2);
            });
            pts = pts.OrderBy(x => x.X).ToList();
            // Wall plane Y is the column face at Item1.Y plus half the Y extent. It moves a
            // further GirtHeight outward only when girts are not between columns and run over the
            // side columns.
            var Y = IsBetColumn == true || IsOverSideColumns == false ? VerticalColumnLocation[0].Item1.Y + VerticalColumnLocation[0].Item3 / 2 : VerticalColumnLocation[0].Item1.Y + VerticalColumnLocation[0].Item3 / 2 + GirtHeight;

            for (int k = 0; k < Zstations.Count; k++)
            {
                List<XYZ> newPts = new List<XYZ>(pts);
                // Openings that do not span this height lose their jambs as break points. The
                // tests are strict, so at a height equal to a sill or header the jambs stay: the
                // girt is split at them but still drawn across the opening.
                openingInfos.Where(x => x.headerheight < Zstations[k] || x.sillheight > Zstations[k]).ToList().ForEach(x =>
                {
                    newPts.Remove(x.p1);
                    newPts.Remove(x.p2);
                });
                for (int i = 0; i < newPts.Count - 1; i++)
                {
                    // The comparison is exact on doubles, so only a pair whose X values match a
                    // column's edges exactly counts as lying inside that column.
                    if (columnLines.Any(x => x.Item1 == newPts[i].X && x.Item2 == newPts[i + 1].X))
                        continue;

                    // Skips the span between an opening's own jambs when the opening covers this
                    // height; the match needs p1 to sort before p2.
                    if (openingInfos.Any(x => x.p1 == newPts[i] && x.p2 == newPts[i + 1] && x.headerheight > Zstations[k] && x.sillheight < Zstations[k]))
                        continue;
                    // Adjacent break points need distinct X values, since Line.CreateBound rejects
                    // a curve shorter than Revit's tolerance.
                    Elevation_GirtLines.Add(Line.CreateBound(new XYZ(newPts[i].X, Y, Zstations[k]), new XYZ(newPts[i + 1].X, Y, Zstations[k])));
                }
            }
            return Elevation_GirtLines;
        }

        /// <summary>
        /// Mirrors the north wall using each column's Item2 point, with the wall plane offset
        /// toward negative Y.
        /// </summary>
        List<Line> GetSouthGirts(List<OpeningInfo> openingInfos)
        {
            var Elevation_GirtLines = new List<Line>();
            List<Tuple<double, double>> columnLines = new List<Tuple<double, double>>();
            VerticalColumnLocation.ForEach(x =>
            {
                XYZ ptXRight = x.Item2 - XYZ.BasisX * (x.Item4 / 2d);
                XYZ ptXLeft = x.Item2 + XYZ.BasisX * (x.Item4 / 2d);
                columnLines.Add(Tuple.Create(ptXRight.X, ptXLeft.X));
            });
            List<XYZ> pts = new List<XYZ>();
            if (IsOverSideColumns)
            {
                pts.Add(VerticalColumnLocation.FirstOrDefault().Item2 - XYZ.BasisX * (VerticalColumnLocation.FirstOrDefault().Item4 / 2d));
                pts.Add(VerticalColumnLocation.LastOrDefault().Item2 + XYZ.BasisX * (VerticalColumnLocation.LastOrDefault().Item4 / 2d));
            }
            else
            {
                pts.AddRange(VerticalColumnLocation.Select(x => x.Item2 + XYZ.BasisX * (x.Item4 / 2d)));
                pts.AddRange(VerticalColumnLocation.Select(x => x.Item2 - XYZ.BasisX * (x.Item4 / 2d)));
            }

            openingInfos.ForEach(o =>
            {
                pts.Add(o.p1);
                pts.Add(o.p2);
            });
            pts = pts.OrderBy(x => x.X).ToList();
            var Y = IsBetColumn == true || IsOverSideColumns == false ? VerticalColumnLocation[0].Item2.Y - VerticalColumnLocation[0].Item3 / 2 : VerticalColumnLocation[0].Item2.Y - VerticalColumnLocation[0].Item3 / 2 - GirtHeight;
            // Only heights below knee level get south-wall girts. E.g. heights 200, 700, 1950,
            // 3200, 4450 and 5700 with knee level 4000 keep the first four.
            var zStationsBelowKnee = Zstations.Where(x => x < mmKneeLevel).ToList();
            for (int k = 0; k < zStationsBelowKnee.Count; k++)
            {
                List<XYZ> newPts = new List<XYZ>(pts);
                openingInfos.Where(x => x.headerheight < zStationsBelowKnee[k] || x.sillheight > zStationsBelowKnee[k]).ToList().ForEach(x =>
                {
                    newPts.Remove(x.p1);
                    newPts.Remove(x.p2);
                });
                for (int i = 0; i < newPts.Count - 1; i++)
                {
                    if (columnLines.Any(x => x.Item1 == newPts[i].X && x.Item2 == newPts[i + 1].X))
                        continue;

                    if (openingInfos.Any(x => x.p1 == newPts[i] && x.p2 == newPts[i + 1] && x.headerheight > zStationsBelowKnee[k] && x.sillheight < zStationsBelowKnee[k]))
                        continue;
                    Elevation_GirtLines.Add(Line.CreateBound(new XYZ(newPts[i].X, Y, zStationsBelowKnee[k]), new XYZ(newPts[i + 1].X, Y, zStationsBelowKnee[k])));

                }
            }
            return Elevation_GirtLines;
        }

        /// <summary>
        /// Builds east-wall girt segments along Y at the last column's X. Each segment is trimmed
        /// against the underside of the highest-X rafter pair.
        /// </summary>
        List<Line> GetEastGirts(List<OpeningInfo> openingInfos)
        {
            var tupleLocation = VerticalBeamLocation.LastOrDefault();
            // These are the underside lines of both rafters of that pair, offset by the rafter
            // depth Item3.
            Line bottomVerticesSide1 = GetBottomVerticesOfRafter(tupleLocation.Item1, tupleLocation.Item3);
            Line bottomVerticesSide2 = GetBottomVerticesOfRafter(tupleLocation.Item2, tupleLocation.Item3);
            var ZeroXbottomVerticesSide1 = bottomVerticesSide1.GetEndPoint(0);
            var Elevation_GirtLines = new List<Line>();
            List<XYZ> pts = new List<XYZ>();
            // The two end break points come from the last column's Item1 and Item2 points. They
            // are shifted by half its Y extent in opposite directions, and which way depends on
            // whether girts run over the end columns.
            if (IsOverEndColumns)
            {
                pts.Add(VerticalColumnLocation.LastOrDefault().Item1 + XYZ.BasisY * (VerticalColumnLocation.LastOrDefault().Item3 / 2d));
                pts.Add(VerticalColumnLocation.LastOrDefault().Item2 - XYZ.BasisY * (VerticalColumnLocation.LastOrDefault().Item3 / 2d));
            }
            else
            {
                pts.Add(VerticalColumnLocation.LastOrDefault().Item1 - XYZ.BasisY * (VerticalColumnLocation.LastOrDefault().Item3 / 2d));
                pts.Add(VerticalColumnLocation.LastOrDefault().Item2 + XYZ.BasisY * (VerticalColumnLocation.LastOrDefault().Item3 / 2d));
            }
            openingInfos.ForEach(o =>
            {
                pts.Add(o.p1);
                pts.Add(o.p2);
            });
            pts = pts.OrderBy(x => x.Y).ToList();
            // Wall plane X is the last column's Item1 X plus half its X extent. GirtHeight is
            // added only when girts run over the end columns and are not between them.
            var X = IsBetColumn == true || IsOverEndColumns == false ? VerticalColumnLocation.LastOrDefault().Item1.X + VerticalColumnLocation.LastOrDefault().Item4 / 2d : VerticalColumnLocation.LastOrDefault().Item1.X + VerticalColumnLocation.LastOrDefault().Item4 / 2d + GirtHeight;
            for (int k = 0; k < Zstations.Count; k++)
            {
                List<XYZ> newPts = new List<XYZ>(pts);
                openingInfos.Where(x => x.headerheight < Zstations[k] || x.sillheight > Zstations[k]).ToList().ForEach(x =>
                {
                    newPts.Remove(x.p1);
                    newPts.Remove(x.p2);
                });
                for (int i = 0; i < newPts.Count - 1; i++)
                {
                    if (openingInfos.Any(x => x.p1 == newPts[i] && x.p2 == newPts[i + 1] && x.headerheight > Zstations[k] && x.sillheight < Zstations[k]))
                        continue;

                    var p1 = new XYZ(X, newPts[i].Y, Zstations[k]);
                    var p2 = new XYZ(X, newPts[i + 1].Y, Zstations[k]);
                    // The test line lies in the plane of the rafter underside, taking its X from
                    // the underside's start point. It is raised by half of GirtTotalWidth so it
                    // meets the underside where the girt's top edge would.
                    var p1InRafter = new XYZ(ZeroXbottomVerticesSide1.X, newPts[i].Y, Zstations[k]);
                    var p2InRafter = new XYZ(ZeroXbottomVerticesSide1.X, newPts[i + 1].Y, Zstations[k]);
                    var lineJustInside = Line.CreateBound(p1InRafter + XYZ.BasisZ * GirtTotalWidth / 2d, p2InRafter + XYZ.BasisZ * GirtTotalWidth / 2d);

                    var intersection1 = bottomVerticesSide1.GetFirstIntersectionPoint(lineJustInside);
                    var intersection2 = bottomVerticesSide2.GetFirstIntersectionPoint(lineJustInside);
                    // A null result means no meeting point was found and the endpoint is kept.
                    // Otherwise, lowering the meeting point by the same half width returns the end
                    // to this girt height at the Y where the top edge touches the rafter; X stays
                    // on the wall plane.
                    if (intersection1 != null)
                    {
                        var otp1 = intersection1 - XYZ.BasisZ * GirtTotalWidth / 2d;
                        p1 = new XYZ(X, otp1.Y, otp1.Z);
                    }
                    // The second rafter is used for trimming only on gable sheds; otherwise p2
                    // keeps its column or opening Y.
                    if (IsGable && intersection2 != null)
                    {
                        var otp2 = intersection2 - XYZ.BasisZ * GirtTotalWidth / 2d;
                        p2 = new XYZ(X, otp2.Y, otp2.Z);
                    }
                    // A segment with both ends above a rafter underside lies in the roof zone and
                    // is dropped. A segment with only one end above is kept.
                    if (ArePointsOnSameSideOfLineOverRafter(p1, p2, bottomVerticesSide1))
                        continue;
                    if (IsGable && ArePointsOnSameSideOfLineOverRafter(p1, p2, bottomVerticesSide2))
                        continue;
                    Elevation_GirtLines.Add(Line.CreateBound(p1, p2));
                }
            }
            return Elevation_GirtLines;
        }

        /// <summary>
        /// Mirrors the east wall using the first rafter pair and the first column, with the wall
        /// plane offset toward negative X.
        /// </summary>
        List<Line> GetWestGirts(List<OpeningInfo> openingInfos)
        {
            var tupleLocation = VerticalBeamLocation.FirstOrDefault();
            Line bottomVerticesSide1 = GetBottomVerticesOfRafter(tupleLocation.Item1, tupleLocation.Item3);
            Line bottomVerticesSide2 = GetBottomVerticesOfRafter(tupleLocation.Item2, tupleLocation.Item3);
            var ZeroXbottomVerticesSide1 = bottomVerticesSide1.GetEndPoint(0);
            var Elevation_GirtLines = new List<Line>();
            List<XYZ> pts = new List<XYZ>();
            if (IsOverEndColumns)
            {
                pts.Add(VerticalColumnLocation.FirstOrDefault().Item1 + XYZ.BasisY * (VerticalColumnLocation.FirstOrDefault().Item3 / 2d));
                pts.Add(VerticalColumnLocation.FirstOrDefault().Item2 - XYZ.BasisY * (VerticalColumnLocation.FirstOrDefault().Item3 / 2d));
            }
            else
            {
                pts.Add(VerticalColumnLocation.FirstOrDefault().Item1 - XYZ.BasisY * (VerticalColumnLocation.FirstOrDefault().Item3 / 2d));
                pts.Add(VerticalColumnLocation.FirstOrDefault().Item2 + XYZ.BasisY * (VerticalColumnLocation.FirstOrDefault().Item3 / 2d));
            }
            openingInfos.ForEach(o =>
            {
                pts.Add(o.p1);
                pts.Add(o.p2);
            });
            pts = pts.OrderBy(x => x.Y).ToList();
            // Same rule as the east wall, but half the X extent and GirtHeight are subtracted
            // instead of added.
            var X = IsBetColumn == true || IsOverEndColumns == false ? VerticalColumnLocation.FirstOrDefault().Item1.X - VerticalColumnLocation.FirstOrDefault().Item4 / 2d : VerticalColumnLocation.FirstOrDefault().Item1.X - VerticalColumnLocation.FirstOrDefault().Item4 / 2d - GirtHeight;
            for (int k = 0; k < Zstations.Count; k++)
            {
                List<XYZ> newPts = new List<XYZ>(pts);
                openingInfos.Where(x => x.headerheight < Zstations[k] || x.sillheight > Zstations[k]).ToList().ForEach(x =>
                {
                    newPts.Remove(x.p1);
                    newPts.Remove(x.p2);
                });
                for (int i = 0; i < newPts.Count - 1; i++)
                {
                    if (openingInfos.Any(x => x.p1 == newPts[i] && x.p2 == newPts[i + 1] && x.headerheight > Zstations[k] && x.sillheight < Zstations[k]))
                        continue;

                    var p1 = new XYZ(X, newPts[i].Y, Zstations[k]);
                    var p2 = new XYZ(X, newPts[i + 1].Y, Zstations[k]);
                    var p1InRafter = new XYZ(ZeroXbottomVerticesSide1.X, newPts[i].Y, Zstations[k]);
                    var p2InRafter = new XYZ(ZeroXbottomVerticesSide1.X, newPts[i + 1].Y, Zstations[k]);
                    var lineJustInside = Line.CreateBound(p1InRafter + XYZ.BasisZ * GirtTotalWidth / 2, p2InRafter + XYZ.BasisZ * GirtTotalWidth / 2);

                    var intersection1 = bottomVerticesSide1.GetFirstIntersectionPoint(lineJustInside);
                    var intersection2 = bottomVerticesSide2.GetFirstIntersectionPoint(lineJustInside);
                    if (intersection1 != null)
                    {
                        var otp1 = intersection1 - XYZ.BasisZ * GirtTotalWidth / 2;
                        p1 = new XYZ(X, otp1.Y, otp1.Z);
                    }
                    if (IsGable && intersection2 != null)
                    {
                        var otp2 = intersection2 - XYZ.BasisZ * GirtTotalWidth / 2;
                        p2 = new XYZ(X, otp2.Y, otp2.Z);
                    }
                    if (ArePointsOnSameSideOfLineOverRafter(p1, p2, bottomVerticesSide1))
                        continue;
                    if (IsGable && ArePointsOnSameSideOfLineOverRafter(p1, p2, bottomVerticesSide2))
                        continue;

                    Elevation_GirtLines.Add(Line.CreateBound(p1, p2));
                }
            }
            return Elevation_GirtLines;
        }

        /// <summary>
        /// Returns true only when both points lie above the line. Project gives the nearest point
        /// on the bound line, and a downward vector from the point to that nearest point means the
        /// point is higher. Because the projection stays within the line's ends, a point past an
        /// end is compared with that end. Two points that are both below return false.
        /// </summary>
        bool ArePointsOnSameSideOfLineOverRafter(XYZ p1, XYZ p2, Line line)
        {
            IntersectionResult result1 = line.Project(p1);
            IntersectionResult result2 = line.Project(p2);

            if ((result1.XYZPoint - p1).Normalize().Z < 0 && (result2.XYZPoint - p2).Normalize().Z < 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the rafter line moved by rafterDepth downward and perpendicular to the rafter,
        /// within its vertical plane. This is the underside edge used to trim end-wall girts.
        /// </summary>
        Line GetBottomVerticesOfRafter(Line rafterLine, double rafterDepth)
        {
            XYZ pt1 = rafterLine.GetEndPoint(0);
            XYZ pt2 = rafterLine.GetEndPoint(1);

            // Calculer la direction de la lame
            XYZ lameDirection = rafterLine.Direction.Normalize();

            // Calculer la normale au plan de l'extrusion
            XYZ normale = lameDirection.CrossProduct(XYZ.BasisZ).CrossProduct(lameDirection).Normalize();

            // Forces the offset to point down. E.g. for a level rafter along Y, direction (0,1,0)
            // gives (1,0,0) and then (0,0,1), which is flipped to (0,0,-1), so the line drops by
            // rafterDepth.
            if (normale.Z > 0)
                normale = new XYZ(normale.X * -1, normale.Y * -1, normale.Z * -1);

            // Calculer les vertices une fois l'épaisseur plus grand de la lame
            XYZ pt1Plus = pt1 + normale * rafterDepth;
            XYZ pt2Plus = pt2 + normale * rafterDepth;

            // Créer une ligne à partir des points réunis.
            return Line.CreateBound(pt1Plus, pt2Plus);
        }

    }
}
