/*
 * Computes X-brace lines for the side walls, end walls and roof of a building, using grid lines,
 * column and rafter positions, girts and purlins. Each public Get...BracingLines method walks the
 * bays whose AddWallBracing or AddRoofBracing flag is set and takes the bay's two edge positions
 * from GetBayBoundaryLines. It then asks GetZStations (walls) or GetYStations (roof) for station
 * heights or plan positions, plus possibly subdivided grid positions. Those station methods loop,
 * checking the diagonals with IsValidAngle against a 30 to 60 degree window measured from the bay
 * edge. Braces that are too steep get extra stations snapped to girts or purlins, and braces that
 * are too flat get the bay split into more equal spans. All state is set in the constructor and
 * only read afterwards.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
namespace VelmeBex.BuildingVerticesCalculator
{
    internal class BracingVertixCalculator
    {
        /// <summary>
        /// Each entry is a grid line's start, end and name. The first entry's X and Y span define
        /// the roof profile in GetZAtY, and the X values of the first and last entries are the two
        /// end walls braced in GetEastWestWallBracingLines.
        /// </summary>
        List<Tuple<XYZ, XYZ, string>> VerticalGridLines = new List<Tuple<XYZ, XYZ, string>>();
        /// <summary>
        /// Consecutive entries bound a bay in GetBayBoundaryLines, so bay index i needs entry i+1
        /// to exist. The first entry's two Y values give the roof's plan extent.
        /// </summary>
        private List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        /// <summary>
        /// The Y values of the first and last entries are the two walls braced in
        /// GetNorthSouthWallBracingLines. The entries in between become end-wall bay edges in
        /// GetBayBoundaryLines(i, false).
        /// </summary>
        List<Tuple<XYZ, XYZ, string>> HorizontalGridLines = new List<Tuple<XYZ, XYZ, string>>();
        private double kneeLevel;
        private double ApexLevel;
        private bool IsGable;
        /// <summary>
        /// Indexed in step with VerticalColumnLocation bays, while Ygrids is indexed in step with
        /// the sorted boundary list built in GetBayBoundaryLines(i, false).
        /// </summary>
        private List<CB_Grid> Xgrids;
        private List<CB_Grid> Ygrids;
        List<(List<XYZ>, double)> WindPostLocations;
        /// <summary>
        /// Only the first entry is read, in GetZAtYForWallBracings: Item1 is the inner rafter line,
        /// Item2 the outer one, and Item3 the rafter depth.
        /// </summary>
        private List<Tuple<Line, Line, double, double>> VerticalBeamLocation = new List<Tuple<Line, Line, double, double>>();
        (Dictionary<ShedFaceType, List<Line>>, double, double) GirtsInfo;
        /// <summary>
        /// Purlin lines grouped by roof plan location and type. Only each purlin's start Y is read,
        /// when roof stations are snapped to purlins.
        /// </summary>
        Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> PurlinsInfo;

        public BracingVertixCalculator(List<Tuple<XYZ, XYZ, string>> verticalGridLines,
            List<Tuple<XYZ, XYZ, double, double>> verticalColumnLocation,
            List<Tuple<XYZ, XYZ, string>> horizontalGridLines,
            double kneeLevel,
            double apexLevel,
            bool isGable,
            List<CB_Grid> xgrids,
            List<CB_Grid> ygrids,
            List<(List<XYZ>, double)> windPostLocations,
            List<Tuple<Line, Line, double, double>> verticalBeamLocation,
            (Dictionary<ShedFaceType, List<Line>>, double, double) girtsInfo,
            Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> purlinsInfo)
        {
            this.VerticalGridLines = verticalGridLines;
            this.VerticalColumnLocation = verticalColumnLocation;
            this.HorizontalGridLines = horizontalGridLines;
            this.kneeLevel = kneeLevel;
            this.ApexLevel = apexLevel;
            this.IsGable = isGable;
            this.Xgrids = xgrids;
            this.Ygrids = ygrids;
            this.WindPostLocations = windPostLocations;
            VerticalBeamLocation = verticalBeamLocation;
            this.GirtsInfo = girtsInfo;
            this.PurlinsInfo = purlinsInfo;
        }
        /// <summary>
        /// Returns descending brace heights for one wall bay and outputs the grid positions across
        /// it. It starts with a single panel from maxZ1 down to 0 and repeats until every diagonal
        /// pair lies within 30 to 60 degrees of vertical. A steep pair adds girt-snapped heights,
        /// and a flat pair splits the bay into more equal spans.
        /// </summary>
        private List<double> GetZStations(double grid1, double grid2, double maxZ1, double maxZ2, ShedFaceType shedFaceType, out List<double> Grids)
        {
            // Orders the two tops so maxZ1 is the higher one; the lower top becomes the first
            // station of the second diagonal set.
            if (maxZ2 > maxZ1)
            {
                var temp = maxZ1;
                maxZ1 = maxZ2;
                maxZ2 = temp;
            }

            var zStations1 = new List<double>();

            zStations1.Add(maxZ1);
            zStations1.Add(0);

            List<double> zStations2 = (zStations1);

            Grids = new List<double>() { grid1, grid2 };
            // East and West are end walls whose top follows the rafter. Their panels lie in the
            // Y-Z plane, and grid values are Y positions.
            if (shedFaceType == ShedFaceType.East || shedFaceType == ShedFaceType.West)
            {
                // A vertical reference line; IsValidAngle measures each diagonal's tilt against
                // it.
                Line VL = Line.CreateBound(new XYZ(0, grid1, maxZ1), new XYZ(0, grid1, 0));
                int stationDivisions = 2;
                int gridDivisions = 2;
                while (true)
                {
                    var localcount = zStations1.Count;
                    // The second diagonal set reuses every station except the top, which is
                    // replaced by the lower maxZ2. On a sloped top, the two crossing braces then
                    // start at different heights.
                    zStations2 = zStations1.Where(x => x != maxZ1).ToList();
                    zStations2.Add(maxZ2);
                    zStations2 = (zStations2.OrderByDescending(x => x).ToList());
                    // The top is re-derived from the rafter underside at each current grid
                    // position, because splitting the bay can place a grid where the rafter sits
                    // higher than at the bay edges.
                    maxZ1 = Grids.Select(x => GetZAtYForWallBracings(x)).Max();
                    
                    if (zStations1.Max() < maxZ1)
                    {
                        zStations1.Remove(zStations1.Max());
                        zStations1.Add(maxZ1);
                        zStations1 = (zStations1.OrderByDescending(x => x).ToList());
                    }
                    double angle;
                    if (IsValidAngle(zStations1, zStations2, VL, Grids, shedFaceType, out angle))
                        break;
                    else
                    {
                        // Example: a bay 6000 wide and 12000 high gives atan(6000/12000), about
                        // 26.6 degrees from vertical, so the panel is split at the girt nearest
                        // 6000. That gives roughly 45 degrees.
                        if (angle < 30)
                        {
                            zStations1 = GetZStationsWithRespectToGirts(stationDivisions, maxZ1, shedFaceType);
                            stationDivisions++;
                            // When the girts supply no new height, more divisions cannot help, so
                            // the loop stops with the current stations instead of repeating
                            // forever.
                            if (localcount == zStations1.Count)
                                break;
                        }
                        else if (angle > 60)
                        {
                            // Example: 20000 wide and 6000 high gives about 73.3 degrees, so the
                            // bay splits into two 10000 spans at about 59.0 degrees. Each further
                            // pass uses one more span.
                            var distance = Math.Abs(grid2 - grid1) / gridDivisions;
                            Grids = new List<double>();
                            // Subdivision starts from the smaller edge, so the grids ascend
                            // whichever edge was passed first.
                            var startGrid = Math.Min(grid1, grid2);
                            Grids.Add(startGrid);
                            for (int i = 0; i < gridDivisions; i++)
                                Grids.Add(startGrid + (i + 1) * distance);
                            gridDivisions++;
                        }
                    }

                }
            }
            else
            {
                // North and South are side walls with a flat top. Their panels lie in the X-Z
                // plane, and maxZ1 stays fixed.
                Line VL = Line.CreateBound(new XYZ(grid1, 0, maxZ1), new XYZ(grid1, 0, 0));
                int stationDivisions = 2;
                int gridDivisions = 2;
                while (true)
                {
                    var localcount = zStations1.Count;
                    zStations2 = (zStations1.Where(x => x != maxZ1).ToList());
                    zStations2.Add(maxZ2);
                    zStations2 = (zStations2.OrderByDescending(x => x).ToList());
                    double angle;
                    if (IsValidAngle(zStations1, zStations2, VL, Grids, shedFaceType, out angle))
                        break;
                    else
                    {
                        if (angle < 30)
                        {
                            zStations1 = GetZStationsWithRespectToGirts(stationDivisions, maxZ1, shedFaceType);
                            stationDivisions++;
                            if (localcount == zStations1.Count)
                                break;
                        }
                        else if (angle > 60)
                        {
                            // Unlike the end-wall branch, this uses the signed distance from
                            // grid1, so the grids run from grid1 toward grid2 in either direction.
                            var distance = (grid2 - grid1) / gridDivisions;
                            Grids = new List<double>();
                            Grids.Add(grid1);
                            for (int i = 0; i < gridDivisions; i++)
                                Grids.Add(grid1 + (i + 1) * distance);
                            gridDivisions++;
                        }
                    }
                }
            }

            return zStations1;
        }
        /// <summary>
        /// The roof-plan counterpart of GetZStations. It returns descending Y stations between
        /// maxY1 and minY1 for one roof bay and outputs the X grid positions. Diagonals are judged
        /// in plan at Z = 0, and a steep result snaps new stations to purlins at roofPlanLocation.
        /// </summary>
        private List<double> GetYStations(double grid1, double grid2, double maxY1, double minY1, out List<double> Grids, RoofPlanLocation roofPlanLocation)
        {
            var yStations1 = new List<double>();
            yStations1.Add(maxY1);
            yStations1.Add(minY1);

            Grids = new List<double>() { grid1, grid2 };
            // A reference line along Y at the bay's first edge. The stations are kept descending
            // so that each diagonal, like this line, runs from the higher Y to the lower.
            Line VL = Line.CreateBound(new XYZ(grid1, maxY1, 0), new XYZ(grid1, minY1, 0));
            int stationDivisions = 2;
            int gridDivisions = 2;
            while (true)
            {
                var localcount = yStations1.Count;
                var curve = Line.CreateBound(new XYZ(grid1, yStations1[0], 0), new XYZ(grid2, yStations1[1], 0));
                double angle;
                if (IsValidAngle(yStations1, VL, Grids, out angle))
                    break;
                else
                {
                    if (angle < 30)
                    {
                        yStations1 = GetYStationsWithRespectToPurlins(stationDivisions, maxY1, minY1, roofPlanLocation);
                        stationDivisions++;
                        // Stops once the purlins yield no additional station; otherwise a bay with
                        // no usable purlins would loop forever.
                        if (localcount == yStations1.Count)
                            break;
                    }
                    else if (angle > 60)
                    {
                        var distance = (grid2 - grid1) / gridDivisions;
                        Grids = new List<double>();
                        Grids.Add(grid1);
                        for (int i = 0; i < gridDivisions; i++)
                            Grids.Add(grid1 + (i + 1) * distance);
                        gridDivisions++;
                    }
                }
            }
            return yStations1;
        }
        /// <summary>
        /// Builds crossing braces on the two walls at the first and last horizontal grid Y, one bay
        /// per Xgrids entry that has AddWallBracing set. Each cell between adjacent heights and
        /// grid positions gets two diagonals forming an X.
        /// </summary>
        public List<Line> GetNorthSouthWallBracingLines()
        {
            List<Line> ls = new List<Line>();
            double xGrid1 = HorizontalGridLines.FirstOrDefault().Item1.Y;
            double xGrid2 = HorizontalGridLines.LastOrDefault().Item1.Y;
            for (int i = 0; i < Xgrids.Count; i++)
            {
                if (Xgrids[i].AddWallBracing)
                {
                    // Bay edges are the X positions of column lines i and i+1.
                    var grids = GetBayBoundaryLines(i, true);
                    var grid1 = grids.Item1.GetEndPoint(0).X;
                    var grid2 = grids.Item2.GetEndPoint(0).X;

                    List<double> southWallZPoints, GridSouth;
                    // The first wall is flat-topped at knee level, so both tops passed are
                    // kneeLevel.
                    southWallZPoints = GetZStations(grid1, grid2, kneeLevel, kneeLevel, ShedFaceType.South, out GridSouth);
                    for (int zloc = 0; zloc < southWallZPoints.Count - 1; zloc++)
                    {
                        for (int yGridLoc = 0; yGridLoc < GridSouth.Count - 1; yGridLoc++)
                        {
                            // One diagonal runs from the upper-left to the lower-right corner of
                            // the cell, and the next line runs from the upper-right to the
                            // lower-left.
                            ls.Add(Line.CreateBound(new XYZ(GridSouth[yGridLoc], xGrid1, southWallZPoints[zloc]), new XYZ(GridSouth[yGridLoc + 1], xGrid1, southWallZPoints[zloc + 1])));
                            ls.Add(Line.CreateBound(new XYZ(GridSouth[yGridLoc + 1], xGrid1, southWallZPoints[zloc]), new XYZ(GridSouth[yGridLoc], xGrid1, southWallZPoints[zloc + 1])));
                        }
                    }
                    List<double> northWallZPoints, GridNorth;
                    northWallZPoints = GetZStations(grid1, grid2, ApexLevel, ApexLevel, ShedFaceType.North, out GridNorth);
                    // In a gable building both side walls stop at knee level, so the second wall
                    // reuses the first wall's stations. Otherwise the apex-level stations replace
                    // them for the second wall.
                    if (!IsGable)
                    {
                        southWallZPoints = northWallZPoints;
                        GridSouth = GridNorth;
                    }
                    for (int zloc = 0; zloc < southWallZPoints.Count - 1; zloc++)
                    {
                        for (int yGridLoc = 0; yGridLoc < GridSouth.Count - 1; yGridLoc++)
                        {
                            ls.Add(Line.CreateBound(new XYZ(GridSouth[yGridLoc], xGrid2, southWallZPoints[zloc]), new XYZ(GridSouth[yGridLoc + 1], xGrid2, southWallZPoints[zloc + 1])));
                            ls.Add(Line.CreateBound(new XYZ(GridSouth[yGridLoc + 1], xGrid2, southWallZPoints[zloc]), new XYZ(GridSouth[yGridLoc], xGrid2, southWallZPoints[zloc + 1])));
                        }
                    }
                }
            }
            return ls;

        }
        /// <summary>
        /// Builds roof X-braces for each Xgrids bay with AddRoofBracing set. Stations are chosen in
        /// plan along Y, then lifted to the roof surface with GetZAtY, so each brace follows the
        /// slope.
        /// </summary>
        public List<Line> GetEastWestRoofBracingLines()
        {
            var ls = new List<Line>();
            var topVLGridLInes = new List<double>();
            // The two Y values of the first column line give the roof's plan extent across the
            // frame.
            topVLGridLInes.Add(VerticalColumnLocation.First().Item1.Y);
            topVLGridLInes.Add(VerticalColumnLocation.First().Item2.Y);

            for (int i = 0; i < Xgrids.Count; i++)
            {
                if (Xgrids[i].AddRoofBracing)
                {
                    var grids = GetBayBoundaryLines(i, true);
                    var xGrid1 = grids.Item1.GetEndPoint(0).X;
                    var xGrid2 = grids.Item2.GetEndPoint(0).X;


                    if (IsGable)
                    {
                        List<double> roofTopYStations, roofTopGrids;
                        // A gable roof is braced as two separate slopes meeting at the mid Y. The
                        // purlin filter keeps only Y values strictly between the max and min
                        // arguments, so purlins are found only when Item1.Y lies above the
                        // midpoint.
                        roofTopYStations = GetYStations(xGrid1, xGrid2, topVLGridLInes.FirstOrDefault(), (topVLGridLInes[0] + topVLGridLInes[1]) / 2, out roofTopGrids, RoofPlanLocation.Bottom);

                        for (int YStationsLoc = 0; YStationsLoc < roofTopYStations.Count - 1; YStationsLoc++)
                        {
                            var currYStation = roofTopYStations[YStationsLoc];
                            var nextYStation = roofTopYStations[YStationsLoc + 1];
                            // GetZAtY returns -1 when the probe misses the roof line, which would
                            // put that brace end at Z = -1.
                            var currZstation = GetZAtY(currYStation);
                            var nextZStation = GetZAtY(nextYStation);
                            for (int gr = 0; gr < roofTopGrids.Count - 1; gr++)
                            {
                                ls.Add(Line.CreateBound(new XYZ(roofTopGrids[gr], currYStation, currZstation), new XYZ(roofTopGrids[gr + 1], nextYStation, nextZStation)));
                                ls.Add(Line.CreateBound(new XYZ(roofTopGrids[gr + 1], currYStation, currZstation), new XYZ(roofTopGrids[gr], nextYStation, nextZStation)));
                            }
                        }

                        List<double> roofBottomYStations, roofBottomGrids;
                        roofBottomYStations = GetYStations(xGrid1, xGrid2, (topVLGridLInes[0] + topVLGridLInes[1]) / 2, topVLGridLInes.LastOrDefault(), out roofBottomGrids, RoofPlanLocation.Top);
                        for (int YStationsLoc = 0; YStationsLoc < roofBottomYStations.Count - 1; YStationsLoc++)
                        {
                            var currYStation = roofBottomYStations[YStationsLoc];
                            var nextYStation = roofBottomYStations[YStationsLoc + 1];
                            var currZstation = GetZAtY(currYStation);
                            var nextZStation = GetZAtY(nextYStation);
                            for (int gr = 0; gr < roofBottomGrids.Count - 1; gr++)
                            {
                                ls.Add(Line.CreateBound(new XYZ(roofBottomGrids[gr], currYStation, currZstation), new XYZ(roofBottomGrids[gr + 1], nextYStation, nextZStation)));
                                ls.Add(Line.CreateBound(new XYZ(roofBottomGrids[gr + 1], currYStation, currZstation), new XYZ(roofBottomGrids[gr], nextYStation, nextZStation)));
                            }
                        }
                        // Skips the single-slope code below, which otherwise would add a second
                        // set of braces over the full width.
                        continue;
                    }
                    List<double> roofYStations, roofGrids;
                    // A mono-slope roof is one plane, so a single station set spans the whole Y
                    // extent.
                    roofYStations = GetYStations(xGrid1, xGrid2, topVLGridLInes.FirstOrDefault(), topVLGridLInes.LastOrDefault(), out roofGrids, RoofPlanLocation.Bottom);
                    for (int YStationsLoc = 0; YStationsLoc < roofYStations.Count - 1; YStationsLoc++)
                    {
                        var currYStation = roofYStations[YStationsLoc];
                        var nextYStation = roofYStations[YStationsLoc + 1];
                        var currZstation = GetZAtY(currYStation);
                        var nextZStation = GetZAtY(nextYStation);
                        for (int gr = 0; gr < roofGrids.Count - 1; gr++)
                        {
                            ls.Add(Line.CreateBound(new XYZ(roofGrids[gr], currYStation, currZstation), new XYZ(roofGrids[gr + 1], nextYStation, nextZStation)));
                            ls.Add(Line.CreateBound(new XYZ(roofGrids[gr + 1], currYStation, currZstation), new XYZ(roofGrids[gr], nextYStation, nextZStation)));
                        }
                    }
                }
            }
            return ls;

        }
        /// <summary>
        /// Braces both end walls, at the X of the first and last vertical grid lines, with the same
        /// pattern. There is one bay per Ygrids entry that has AddWallBracing set. The top row
        /// starts on the rafter underside, so its upper ends follow the roof slope.
        /// </summary>
        public List<Line> GetEastWestWallBracingLines()
        {
            var ySttion = WindPostLocations.OrderByDescending(x => x.Item1.FirstOrDefault().Y).ToList();
            List<Line> ls = new List<Line>();
            double xGrid1 = VerticalGridLines.FirstOrDefault().Item1.X;
            double xGrid2 = VerticalGridLines.LastOrDefault().Item1.X;
            for (int i = 0; i < Ygrids.Count; i++)
            {
                if (Ygrids[i].AddWallBracing)
                {
                    var grids = GetBayBoundaryLines(i, false);
                    var grid1 = grids.Item1.GetEndPoint(0).Y;
                    var grid2 = grids.Item2.GetEndPoint(0).Y;

                    // Each bay edge's height comes from the rafter underside at that Y, so the two
                    // edges of a bay can differ.
                    var grid1Zstation = GetZAtYForWallBracings(grid1);
                    var grid2ZStation = GetZAtYForWallBracings(grid2);
                    List<double> ZPoints, grids2;
                    ZPoints = GetZStations(grid1, grid2, grid1Zstation, grid2ZStation, ShedFaceType.East, out grids2);
                    double z1 = 0;
                    double z2 = 0;
                    for (int zloc = 0; zloc < ZPoints.Count - 1; zloc++)
                    {
                        for (int yGridLoc = 0; yGridLoc < grids2.Count - 1; yGridLoc++)
                        {
                            // Only the top row is sloped. Its upper brace ends are read from the
                            // rafter at each grid position, while lower rows start at the flat
                            // station height.
                            if (zloc == 0)
                                z1 = GetZAtYForWallBracings(grids2[yGridLoc]);
                            else
                                z1 = ZPoints[zloc];
                            if (zloc == 0)
                                z2 = GetZAtYForWallBracings(grids2[yGridLoc + 1]);
                            else
                                z2 = ZPoints[zloc];


                            // The same cell gets the same two diagonals on both end walls; only X
                            // changes between these pairs.
                            ls.Add(Line.CreateBound(new XYZ(xGrid1, grids2[yGridLoc], z1), new XYZ(xGrid1, grids2[yGridLoc + 1], ZPoints[zloc + 1])));
                            ls.Add(Line.CreateBound(new XYZ(xGrid1, grids2[yGridLoc + 1], z2), new XYZ(xGrid1, grids2[yGridLoc], ZPoints[zloc + 1])));

                            ls.Add(Line.CreateBound(new XYZ(xGrid2, grids2[yGridLoc], z1), new XYZ(xGrid2, grids2[yGridLoc + 1], ZPoints[zloc + 1])));
                            ls.Add(Line.CreateBound(new XYZ(xGrid2, grids2[yGridLoc + 1], z2), new XYZ(xGrid2, grids2[yGridLoc], ZPoints[zloc + 1])));
                        }
                    }
                }
            }
            return ls;

        }


        /// <summary>
        /// Picks noOfDivisions - 1 intermediate heights by snapping equal divisions of maxZ to the
        /// nearest distinct girt heights on that face, then adds maxZ and 0. Example: maxZ 6000,
        /// two divisions and girts at 1500, 3200 and 4800 give the target 3000, which yields [6000,
        /// 3200, 0].
        /// </summary>
        private List<double> GetZStationsWithRespectToGirts(int noOfDivisions, double maxZ, ShedFaceType shedFaceType)
        {
            // Girts at the same height are merged, so each height is offered once.
            var zStations = GirtsInfo.Item1[shedFaceType].GroupBy(x => x.GetEndPoint(0).Z).Select(k => k.Key).OrderByDescending(x => x).ToList();
            var distanceZ = maxZ / noOfDivisions;
            List<double> z2 = new List<double>();
            for (int i = 0; i < noOfDivisions - 1; i++)
            {
                var dist = distanceZ * (i + 1);
                // When no girts remain, FirstOrDefault yields 0, which Distinct later merges with
                // the floor station.
                var grid = zStations.OrderBy(x => Math.Abs(x - dist)).FirstOrDefault();
                z2.Add(grid);
                // Removing the chosen girt keeps two targets from snapping to the same height.
                zStations.Remove(grid);
            }

            z2.Add(maxZ); z2.Add(0);
            z2 = z2.Distinct().OrderByDescending(x => x).ToList();
            return (z2);
        }
        /// <summary>
        /// Roof-plan counterpart of the girt snapping. Targets are spaced equally upward from minY.
        /// Example: minY 0, maxY 10000 and two divisions give the target 5000, which snaps to the
        /// nearest purlin Y strictly between the bounds.
        /// </summary>
        private List<double> GetYStationsWithRespectToPurlins(int noOfDivisions, double maxY, double minY, RoofPlanLocation roofPlanLocation)
        {

            var yStations = this.PurlinsInfo[roofPlanLocation].Values.SelectMany(c => c).Select(x => x.GetEndPoint(0).Y).Where(x => (x < maxY && x > minY)).OrderByDescending(x => x).ToList();

            double distanceY = (maxY - minY) / noOfDivisions;
            List<double> distanceYList = new List<double>();
            for (int i = 0; i < noOfDivisions - 1; i++)
            {
                var dist = minY + (distanceY) * (i + 1);
                // With no purlins left, minY is returned. It duplicates the lower bound and is
                // removed by Distinct, so the station count stops growing.
                var grid = yStations.OrderBy(x => Math.Abs(x - dist)).FirstOrDefault(minY);
                distanceYList.Add(grid);
                yStations.Remove(grid);
            }

            distanceYList.Add(maxY); distanceYList.Add(minY);
            return distanceYList.Distinct().OrderByDescending(x => x).ToList();
        }

        /// <summary>
        /// AngleTo gives the angle between the two directions in radians, from 0 to pi, and
        /// ToDegree's result is tested against the open range 30 to 60. Exactly 30 or 60 counts as
        /// invalid here.
        /// </summary>
        private bool IsValidAngle(Line sloped, Line VlLine, out double angle)
        {
            angle = sloped.Direction.AngleTo(VlLine.Direction).ToDegree();
            if (angle > 180)
            {
                angle = angle - 180;
            }
            if (angle > 30 && angle < 60)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds both diagonal sets for every cell and returns false at the first cell whose
        /// averaged pair angle falls outside 30 to 60. avgAngle then holds that cell's value, and
        /// the caller uses it to decide whether to add stations or split grids.
        /// </summary>
        private bool IsValidAngle(List<double> zStations1, List<double> zStations2, Line VlLine, List<double> Grids, ShedFaceType shedFaceType, out double avgAngle)
        {
            avgAngle = 0;
            List<Line> sloped = new List<Line>();
            List<Line> sloped2 = new List<Line>();
            if (shedFaceType == ShedFaceType.East || shedFaceType == ShedFaceType.West)
            {
                for (int i = 0; i < zStations1.Count - 1; i++)
                {
                    for (int j = 0; j < Grids.Count - 1; j++)
                    {
                        double z1, z2;
                        // For end walls the top row's upper ends sit on the rafter at each grid
                        // position, matching what GetEastWestWallBracingLines later draws.
                        if (i == 0) z1 = GetZAtYForWallBracings(Grids[j]);
                        else
                            z1 = zStations1[i];
                        if (i == 0) z2 = GetZAtYForWallBracings(Grids[j + 1]);
                        else
                            z2 = zStations1[i];

                        sloped.Add(Line.CreateBound(new XYZ(0, Grids[j], z1), new XYZ(0, Grids[j + 1], zStations1[i + 1])));
                        // zStations2 is indexed with zStations1's bounds, so both lists must hold
                        // the same number of stations.
                        sloped2.Add(Line.CreateBound(new XYZ(0, Grids[j + 1], z2), new XYZ(0, Grids[j], zStations2[i + 1])));
                    }
                }
            }
            else
            {
                for (int i = 0; i < zStations1.Count - 1; i++)
                {
                    for (int j = 0; j < Grids.Count - 1; j++)
                    {
                        sloped.Add(Line.CreateBound(new XYZ(Grids[j], 0, zStations1[i]), new XYZ(Grids[j + 1], 0, zStations1[i + 1])));
                        sloped2.Add(Line.CreateBound(new XYZ(Grids[j + 1], 0, zStations2[i]), new XYZ(Grids[j], 0, zStations2[i + 1])));
                    }
                }
            }

            for (int i = 0; i < sloped.Count; i++)
            {
                double angle1;
                IsValidAngle(sloped[i], VlLine, out angle1);
                double angle2;
                IsValidAngle(sloped2[i], VlLine, out angle2);
                // Averaging lets one brace of a pair fall slightly outside the window when its
                // partner compensates. Example: 28 and 34 average to 31, which passes.
                avgAngle = (angle1 + angle2) / 2;
                if (avgAngle < 30 || avgAngle > 60)
                {
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Plan-view check for roof stations: every diagonal must lie within 30 to 60 degrees of
        /// the reference line. Only one direction per cell is tested, since the crossing brace
        /// mirrors it at the same angle.
        /// </summary>
        private bool IsValidAngle(List<double> YStations, Line VlLine, List<double> Grids, out double avgAngle)
        {
            avgAngle = 0;
            List<Line> sloped = new List<Line>();
            for (int i = 0; i < YStations.Count - 1; i++)
            {
                for (int j = 0; j < Grids.Count - 1; j++)
                {
                    sloped.Add(Line.CreateBound(new XYZ(Grids[j], YStations[i], 0), new XYZ(Grids[j + 1], YStations[i + 1], 0)));
                }
            }

            for (int i = 0; i < sloped.Count; i++)
            {
                double angle1;
                IsValidAngle(sloped[i], VlLine, out angle1);
                avgAngle = angle1;
                if (avgAngle < 30 || avgAngle > 60)
                {
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Returns the roof height at plan position Y by intersecting a vertical probe with the
        /// roof line through the first vertical grid line. The roof line runs between kneeLevel at
        /// the eaves and ApexLevel at the ridge. It returns -1 when the probe misses.
        /// </summary>
        private double GetZAtY(double Y)
        {
            Tuple<XYZ, XYZ, string> VL = VerticalGridLines.First();
            var x = VL.Item1.X;
            // The probe reaches 5000 above the apex so it crosses the roof line wherever Y lies
            // within the grid line's span.
            var Line1 = Line.CreateBound(new XYZ(x, Y, 0), new XYZ(x, Y, this.ApexLevel + 5000));
            Line Line2 = null;
            if (IsGable)
            {
                var middleY = (VL.Item1.Y + VL.Item2.Y) / 2;
                // Gable: a Y above the midpoint uses the half that rises from kneeLevel at Item1.Y
                // to the apex, and other Y values use the half that falls from the apex to
                // Item2.Y.
                if (Y > middleY)
                    Line2 = Line.CreateBound(new XYZ(x, VL.Item1.Y, kneeLevel), new XYZ(x, middleY, this.ApexLevel));
                else
                    Line2 = Line.CreateBound(new XYZ(x, middleY, this.ApexLevel), new XYZ(x, VL.Item2.Y, kneeLevel));
            }
            else
                Line2 = Line.CreateBound(new XYZ(x, VL.Item1.Y, this.ApexLevel), new XYZ(x, VL.Item2.Y, kneeLevel));
            var intP = Line1.GetFirstIntersectionPoint(Line2);
            if (intP != null)
                return intP.Z;

            return -1;
        }
        /// <summary>
        /// Returns the height of the rafter line offset by half the rafter depth at plan position
        /// Y. The wall-brace tops are measured from this height rather than from the roof line. It
        /// returns -1 when the probe misses.
        /// </summary>
        private double GetZAtYForWallBracings(double Y)
        {
            var outerLine = VerticalBeamLocation.First().Item2;
            var innerLine = VerticalBeamLocation.First().Item1;
            var rafterDepth = VerticalBeamLocation.First().Item3;
            var VL = VerticalGridLines.First();
            var x = innerLine.GetEndPoint(0).X;
            var Line1 = Line.CreateBound(new XYZ(x, Y, 0), new XYZ(x, Y, this.ApexLevel + 5000));
            Line Line2 = null;
            if (IsGable)
            {
                var middleY = (VL.Item1.Y + VL.Item2.Y) / 2;
                // In a gable building, Y above the midpoint of the first vertical grid line reads
                // the outer rafter, and other values read the inner one.
                if (Y > middleY)
                    Line2 = (outerLine.GetBottomLineOfRafter(rafterDepth / 2));
                else
                    Line2 = (innerLine.GetBottomLineOfRafter(rafterDepth / 2));
            }
            else
                Line2 = (innerLine.GetBottomLineOfRafter(rafterDepth / 2));

            // The line returned by ExtendFromBothEnds(5000) is intersected, not the rafter line
            // itself, so probes near the rafter ends still find a point.
            var line2a = Line2.ExtendFromBothEnds(5000);
            var intP = Line1.GetFirstIntersectionPoint(line2a);
            if (intP != null)
                return intP.Z;

            return -1;
        }

        /// <summary>
        /// Returns the grid lines at indexes i and i+1 from the chosen list, so i + 1 must be a
        /// valid index.
        /// </summary>
        private (Line, Line) Get2GridLines(int i, bool IsToSearchInVlGrids)
        {
            if (IsToSearchInVlGrids)
                return (Line.CreateBound(this.VerticalGridLines[i].Item1, this.VerticalGridLines[i].Item2), Line.CreateBound(this.VerticalGridLines[i + 1].Item1, this.VerticalGridLines[i + 1].Item2));
            else
                return (Line.CreateBound(this.HorizontalGridLines[i].Item1, this.HorizontalGridLines[i].Item2), Line.CreateBound(this.HorizontalGridLines[i + 1].Item1, this.HorizontalGridLines[i + 1].Item2));
        }
        /// <summary>
        /// Returns the two lines bounding bay i. For bays along X, these are column lines i and
        /// i+1. For bays along Y, they come from a list sorted by descending Y.
        /// </summary>
        private (Line, Line) GetBayBoundaryLines(int i, bool IsToSearchInVlGrids)
        {
            if (IsToSearchInVlGrids)
                return ((Line.CreateBound(this.VerticalColumnLocation[i].Item1, this.VerticalColumnLocation[i].Item2), Line.CreateBound(this.VerticalColumnLocation[i + 1].Item1, this.VerticalColumnLocation[i + 1].Item2)));
            else
            {
                // The first and last horizontal grid lines are dropped and replaced by lines
                // joining the first and last column ends. The outer bays are then bounded at the
                // column ends rather than at those two grid lines.
                var firstLastLine = HorizontalGridLines.Skip(1).Take(HorizontalGridLines.Count - 2).Select(x => Line.CreateBound(x.Item1, x.Item2)).ToList();
                firstLastLine.Add(Line.CreateBound(this.VerticalColumnLocation.FirstOrDefault().Item1, this.VerticalColumnLocation.LastOrDefault().Item1));
                firstLastLine.Add(Line.CreateBound(this.VerticalColumnLocation.FirstOrDefault().Item2, this.VerticalColumnLocation.LastOrDefault().Item2));
                // Sorting by descending start Y makes index i the higher edge of the bay and i+1
                // the lower one.
                firstLastLine = firstLastLine.OrderByDescending(x => x.GetEndPoint(0).Y).ToList();
                return (firstLastLine[i], firstLastLine[i + 1]);
            }
        }



    }
}
