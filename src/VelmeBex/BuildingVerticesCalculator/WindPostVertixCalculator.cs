/*
 * Computes plan positions and top elevations for a shed's wind posts from its grid lines, girts
 * and rafters. The constructor only stores its inputs. GetWindPostVertex then picks one of four
 * builders, depending on whether posts go on end grids only and whether they are single or paired.
 * Each builder uses the interior horizontal grids as Y stations and sets the outer X positions
 * just inside the west and east girts. It returns one entry per post row: the row's vertices at Z
 * 0 and a height from GetColumnHeight, which intersects a vertical line at the row's Y with a
 * rafter line.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;



namespace VelmeBex.BuildingVerticesCalculator
{

    /// <summary>
    /// All fields are set once in the constructor, except NoOfPostsPerVerticalGrid, which
    /// GetWindPostVertex recomputes on each call.
    /// </summary>
    internal class WindPostVertixCalculator
    {
        bool IsSinglePost;
        bool IsGable;
        int NoOfPostsPerVerticalGrid;
        double postDepth;
        double postWidth;



        /// <summary>
        /// Decides whether interior vertical grid X positions also receive posts or only the west
        /// and east inset positions do.
        /// </summary>
        bool IsToEndGridsOnly;
        (Dictionary<ShedFaceType, List<Line>>, double, double) GirtsInfo;

        /// <summary>
        /// Entry 0 gives rafter lines for end columns and entry 1 for interior ones. Item1 or Item2
        /// is picked by the gable split in GetColumnHeight, and Item3 is passed to
        /// GetBottomLineOfRafter.
        /// </summary>
        List<Tuple<Line, Line, double, double>> VerticalBeamLocation = new List<Tuple<Line, Line, double, double>>();

        /// <summary>
        /// Item1.X supplies interior X stations, and the mid Y of the first entry splits a gable
        /// roof into its two halves.
        /// </summary>
        List<Tuple<XYZ, XYZ, string>> VerticalGridLines = new List<Tuple<XYZ, XYZ, string>>();
        List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        /// <summary>
        /// Only Item1.Y is read, and the first and last entries are skipped, so interior grids
        /// become post stations.
        /// </summary>
        List<Tuple<XYZ, XYZ, string>> HorizontalGridLines = new List<Tuple<XYZ, XYZ, string>>();


        public WindPostVertixCalculator(bool isSinglePost, bool isToEndGridsOnly, List<Tuple<XYZ, XYZ, double, double>> verticalColumnLocation, List<Tuple<Line, Line, double, double>> verticalBeamLocation, List<Tuple<XYZ, XYZ, string>> horizontalGridLines, List<Tuple<XYZ, XYZ, string>> verticalGridLines, double postDepth, double postWidth, (Dictionary<ShedFaceType, List<Line>>, double, double) girtsInfo, bool isGableRoof)
        {
            this.IsSinglePost = isSinglePost;
            this.VerticalBeamLocation = verticalBeamLocation;
            this.IsToEndGridsOnly = isToEndGridsOnly;
            this.VerticalColumnLocation = verticalColumnLocation;
            this.HorizontalGridLines = horizontalGridLines;
            this.VerticalGridLines = verticalGridLines;
            this.postDepth = postDepth;
            this.postWidth = postWidth;
            this.GirtsInfo = girtsInfo;
            this.IsGable = isGableRoof;

        }



        public List<(List<XYZ> vertices, double elevation)> GetWindPostVertex()
        {
            // Only interior horizontal grids carry posts. For example, five grids give three
            // stations, and exactly two grids return an empty list before any girt lookup.
            this.NoOfPostsPerVerticalGrid = this.HorizontalGridLines.Count - 2;
            if (this.NoOfPostsPerVerticalGrid == 0)
            {
                return new List<(List<XYZ> vertices, double elevation)>();
            }

            if (IsToEndGridsOnly && IsSinglePost)
            {
                return GetWindSinglePostVertexAtEndGrids();
            }
            else if (IsToEndGridsOnly && !IsSinglePost)
            {
                return GetWindDoublePostVertexAtEndGrids();
            }
            else if (!IsToEndGridsOnly && IsSinglePost)
            {
                return GetWindSinglePostVertexAtAllGrids();
            }
            else if (!IsToEndGridsOnly && !IsSinglePost)
            {
                return GetWindDoublePostVertexAtAllGrids();
            }

            // Only satisfies the compiler, since the four branches above cover every flag
            // combination.
            return new List<(List<XYZ> vertices, double elevation)>();
        }


        private List<(List<XYZ> vertices, double elevation)> GetWindSinglePostVertexAtEndGrids()
        {

            // Only the first girt on each face and its start point X are used; the West and East
            // keys must exist or the dictionary indexer throws.
            Line WestGirts = GirtsInfo.Item1[ShedFaceType.West].FirstOrDefault();

            Line EastGirts = GirtsInfo.Item1[ShedFaceType.East].FirstOrDefault();

            double overhang = GirtsInfo.Item2;

            // Drops the first and last horizontal grid, so Y values 0, 6, 12, 18 yield stations 6
            // and 12.
            List<double> YStations = HorizontalGridLines.Skip(1).Take(HorizontalGridLines.Count - 1 - 1).Select(x => x.Item1.Y).ToList();


            // Post centres sit inside the girt by the overhang plus half the post depth; girt X 0,
            // overhang 0.5 and depth 0.4 give 0.7, and the east side subtracts the same amount.
            double VertexX1 = WestGirts.GetEndPoint(0).X + overhang + postDepth / 2;
            double VertexX2 = EastGirts.GetEndPoint(0).X - overhang - postDepth / 2;

            var result = new List<(List<XYZ> vertices, double elevation)>();
            for (int i = 0; i < YStations.Count; i++)
            {
                // One west and one east post per station, with the height always taken as for an
                // end column.
                result.Add((
                   new List<XYZ>() { new XYZ(VertexX1, YStations[i], 0), new XYZ(VertexX2, YStations[i], 0) }, GetColumnHeight(YStations[i], true)
                       ));
            }

            return result;


        }


        /// <summary>
        /// Finds the post top as the first intersection of the rafter line, after
        /// ExtendFromBothEnds(2000), with a vertical line at the station Y.
        /// </summary>
        private double GetColumnHeight(double Ystation, bool IsEndColumn)
        {
            // Zero, so the returned height is the intersection Z unchanged.
            int postExtensionToRoof = 0;
            // On a gable, stations with Y above this midpoint use the rafter in Item2 and all
            // others use Item1.
            double YCenterPost = (VerticalGridLines.FirstOrDefault().Item1.Y + VerticalGridLines.FirstOrDefault().Item2.Y) / 2;
            Line TopOfGrid = null;
            // End columns read beam entry 0 and interior columns entry 1, so a request for an
            // interior height needs at least two beam entries.
            if (IsEndColumn)
            {
                if (this.IsGable && Ystation > YCenterPost)
                {
                    TopOfGrid = VerticalBeamLocation.FirstOrDefault().Item2.GetBottomLineOfRafter(VerticalBeamLocation.FirstOrDefault().Item3);
                }
                else
                {
                    TopOfGrid = VerticalBeamLocation.FirstOrDefault().Item1.GetBottomLineOfRafter(VerticalBeamLocation.FirstOrDefault().Item3);
                }
            }
            else
            {
                if (this.IsGable && Ystation > YCenterPost)
                {
                    TopOfGrid = VerticalBeamLocation[1].Item2.GetBottomLineOfRafter(VerticalBeamLocation[1].Item3);
                }
                else
                {
                    TopOfGrid = VerticalBeamLocation[1].Item1.GetBottomLineOfRafter(VerticalBeamLocation[1].Item3);
                }
            }

            // X comes from the rafter's start point so the vertical line shares the rafter's X,
            // running from Z 0 up to 100000.
            var verticalLine = Line.CreateBound(new XYZ(TopOfGrid.GetEndPoint(0).X, Ystation, 0), new XYZ(TopOfGrid.GetEndPoint(0).X, Ystation, 100000));

            var point = TopOfGrid.ExtendFromBothEnds(2000).GetFirstIntersectionPoint(verticalLine);

            if (point != null)
            {
                return point.Z - postExtensionToRoof;
            }
            // Fallback height of 10 when no intersection point comes back.
            return 10;
        }

        /// <summary>
        /// Two rows per station, offset by half the post width: station 6 with width 0.3 gives rows
        /// at 6.15 and 5.85, and each row's height is measured at its own Y.
        /// </summary>
        private List<(List<XYZ> vertices, double elevation)> GetWindDoublePostVertexAtEndGrids()
        {
            Line WestGirts = GirtsInfo.Item1[ShedFaceType.West].FirstOrDefault();

            Line EastGirts = GirtsInfo.Item1[ShedFaceType.East].FirstOrDefault();

            double overhang = GirtsInfo.Item2;

            List<double> YStations = HorizontalGridLines.Skip(1).Take(HorizontalGridLines.Count - 1 - 1).Select(x => x.Item1.Y).ToList();

            double VertexX1 = WestGirts.GetEndPoint(0).X + overhang + postDepth / 2;
            double VertexX2 = EastGirts.GetEndPoint(0).X - overhang - postDepth / 2;


            var result = new List<(List<XYZ> vertices, double elevation)>();
            for (int i = 0; i < YStations.Count; i++)
            {
                double northPostY = YStations[i] + postWidth / 2;
                double southPostY = YStations[i] - postWidth / 2;
                // The north row is added before the south row, so results alternate north, south
                // for each station.
                result.Add((new List<XYZ>() { new XYZ(VertexX1, northPostY, 0), new XYZ(VertexX2, northPostY, 0) }, GetColumnHeight(northPostY, true)));
                result.Add((new List<XYZ>() { new XYZ(VertexX1, southPostY, 0), new XYZ(VertexX2, southPostY, 0) }, GetColumnHeight(southPostY, true)));

            }

            return result;

        }

        /// <summary>
        /// Places the interior vertical grid X values between the inset west and east X values, so
        /// four vertical grids give four vertices per row.
        /// </summary>
        private List<(List<XYZ> vertices, double elevation)> GetWindSinglePostVertexAtAllGrids()
        {

            Line WestGirts = GirtsInfo.Item1[ShedFaceType.West].FirstOrDefault();

            Line EastGirts = GirtsInfo.Item1[ShedFaceType.East].FirstOrDefault();

            double overhang = GirtsInfo.Item2;

            List<double> YStations = HorizontalGridLines.Skip(1).Take(HorizontalGridLines.Count - 1 - 1).Select(x => x.Item1.Y).ToList();

            List<double> XStations = VerticalGridLines.Skip(1).Take(VerticalGridLines.Count - 1 - 1).Select(x => x.Item1.X).ToList();

            double VertexX1 = WestGirts.GetEndPoint(0).X + overhang + postDepth / 2;

            double VertexX2 = EastGirts.GetEndPoint(0).X - overhang - postDepth / 2;

            XStations.Insert(0, VertexX1);
            XStations.Add(VertexX2);

            var result = new List<(List<XYZ> vertices, double elevation)>();

            for (int i = 0; i < YStations.Count; i++)
            {
                List<XYZ> vertices = new List<XYZ>();
                foreach (var XStation in XStations)
                {
                    vertices.Add(new XYZ(XStation, YStations[i], 0));
                }
                // Only the first and last stations count as end columns and use beam entry 0;
                // middle stations use entry 1.
                result.Add((vertices, GetColumnHeight(YStations[i], i == 0 || i == YStations.Count - 1)));
            }

            return result;


        }

        /// <summary>
        /// Combines a full row of X stations with a north and south copy for each station.
        /// </summary>
        private List<(List<XYZ> vertices, double elevation)> GetWindDoublePostVertexAtAllGrids()
        {

            Line WestGirts = GirtsInfo.Item1[ShedFaceType.West].FirstOrDefault();

            Line EastGirts = GirtsInfo.Item1[ShedFaceType.East].FirstOrDefault();
            double overhang = GirtsInfo.Item2;

            List<double> YStations = HorizontalGridLines.Skip(1).Take(HorizontalGridLines.Count - 1 - 1).Select(x => x.Item1.Y).ToList();
            List<double> XStations = VerticalGridLines.Skip(1).Take(VerticalGridLines.Count - 1 - 1).Select(x => x.Item1.X).ToList();

            double VertexX1 = WestGirts.GetEndPoint(0).X + overhang + postDepth / 2;

            double VertexX2 = EastGirts.GetEndPoint(0).X - overhang - postDepth / 2;

            XStations.Insert(0, VertexX1);
            XStations.Add(VertexX2);

            var result = new List<(List<XYZ> vertices, double elevation)>();

            for (int i = 0; i < YStations.Count; i++)
            {

                double northPostY = YStations[i] + postWidth / 2;
                double southPostY = YStations[i] - postWidth / 2;

                List<XYZ> vertices = new List<XYZ>();
                foreach (var XStation in XStations)
                {
                    vertices.Add(new XYZ(XStation, northPostY, 0));
                }
                // The end-column flag depends on the station index, so both rows of a station use
                // the same beam entry.
                result.Add((vertices, GetColumnHeight(northPostY, i == 0 || i == YStations.Count - 1)));

                vertices = new List<XYZ>();
                foreach (var XStation in XStations)
                {
                    vertices.Add(new XYZ(XStation, southPostY, 0));
                }
                result.Add((vertices, GetColumnHeight(southPostY, i == 0 || i == YStations.Count - 1)));

            }

            return result;

        }
    }

}
