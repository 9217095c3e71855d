/*
 * Computes Revit Line geometry for roof purlins from grid, column and beam positions, roof levels
 * and pitch, grouped by roof side and purlin type. GetPurlinsLinesDict picks the gable or the mono
 * routine. Each routine walks down the slope, turning slope distances into plan offsets with the
 * cosine of the pitch and into level drops with its tangent. It then calls GetPurlinLines to turn
 * each (Y, Z) position into one or more lines running along X. The gable routine builds one slope
 * and mirrors it across the ridge plane to get the other, while the mono routine fills only the
 * Bottom side. The constructor sets every field, and the methods only read them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace VelmeBex.BuildingVerticesCalculator
{
    /// <summary>
    /// Every input list must hold at least one entry, because FirstOrDefault on an empty list
    /// returns null and the member access that follows then throws NullReferenceException.
    /// </summary>
    internal class PurlinVertixCalculator
    {
        /// <summary>
        /// Z at the start of GetBottomRoofLine and the base level that purlin heights are dropped
        /// from; mmKneeLevel is the Z at the other end of that line.
        /// </summary>
        double mmApexLevel;
        double mmKneeLevel;
        bool IsGable;
        /// <summary>
        /// Pitch in degrees; every use converts it with PI / 180 before calling Cos or Tan.
        /// </summary>
        double RoofPitch;
        /// <summary>
        /// Edge purlins are placed half this width inside the column face or beam end they sit
        /// against.
        /// </summary>
        double EdgePurlinWidth;
        /// <summary>
        /// Half of this becomes differenceHeight when Purlins.IsLowerFace is set, pulling purlins
        /// back up the slope by that amount.
        /// </summary>
        double NormalPurlinWidth;
        /// <summary>
        /// Main_mmWidth trims bays at interior grid lines and End_mmWidth at the end columns, half
        /// of the width on each side.
        /// </summary>
        double Main_mmWidth;
        double End_mmWidth;
        Purlins Purlins;
        /// <summary>
        /// Only compared with zero: a nonzero value turns that overhang on, and the overhang's
        /// extent is then taken from VerticalBeamLocation.
        /// </summary>
        double overhangTop;
        double overhangBottom;
        /// <summary>
        /// The X of each entry's Item1 marks a bay boundary; the first entry's endpoints also give
        /// the sloping reference line.
        /// </summary>
        List<Tuple<XYZ, XYZ, string>> VerticalGridLines = new List<Tuple<XYZ, XYZ, string>>();
        /// <summary>
        /// Item1 and Item2 are the column positions on the higher and lower sides, and Item3 is the
        /// column depth, half of which is added or subtracted to reach a face. Only the first
        /// entry's Y values and the last entry's X are read.
        /// </summary>
        List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        /// <summary>
        /// The first entry's Item1 line bounds the bottom overhang and its Item2 line bounds the
        /// top overhang.
        /// </summary>
        List<Tuple<Line, Line, double, double>> VerticalBeamLocation = new List<Tuple<Line, Line, double, double>>();
        /// <summary>
        /// Only the first entry is read; its X span gives the length of continuous purlins and of
        /// the mirror plane.
        /// </summary>
        List<Tuple<XYZ, XYZ, string>> HorizontalGridLines = new List<Tuple<XYZ, XYZ, string>>();




        /// <summary>
        /// The lists are kept by reference, not copied, so changes the caller later makes to them
        /// show up in the computed lines.
        /// </summary>
        public PurlinVertixCalculator(Purlins Purlins,
            List<Tuple<XYZ, XYZ, string>> verticalGridLines,
            List<Tuple<XYZ, XYZ, double, double>> verticalColumnLocation,
            List<Tuple<Line, Line, double, double>> verticalBeamLocation,
            List<Tuple<XYZ, XYZ, string>> horizontalGridLines,
            double mmApexLevel, double mmKneeLevel, bool isGable, double roofPitch, double NormalPurlinWidth,
            double EdgepurlinWidth, double main_mmWidth, double end_mmWidth, double overhangTop, double overhangBottom)
        {
            VerticalGridLines = verticalGridLines;
            VerticalColumnLocation = verticalColumnLocation;
            HorizontalGridLines = horizontalGridLines;
            this.mmApexLevel = mmApexLevel;
            this.mmKneeLevel = mmKneeLevel;
            this.Purlins = Purlins;
            IsGable = isGable;
            this.RoofPitch = roofPitch;
            this.EdgePurlinWidth = EdgepurlinWidth;
            this.NormalPurlinWidth = NormalPurlinWidth;
            this.Main_mmWidth = main_mmWidth;
            this.End_mmWidth = end_mmWidth;
            this.overhangTop = overhangTop;
            this.overhangBottom = overhangBottom;
            this.VerticalBeamLocation = verticalBeamLocation;
        }
        /// <summary>
        /// The gable result has both Top and Bottom keys, while the mono result has only Bottom.
        /// </summary>
        public Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> GetPurlinsLinesDict()
        {
            //overhang top can be 0
            //overhang bottom can be 0
            if (IsGable)
            {
                return GetGablePurlinDict();
            }
            else
            {
                return GetMonoPurlinDict();
            }
        }

        /// <summary>
        /// Runs from the first vertical grid line's Item1 end at mmApexLevel to its Item2 end at
        /// mmKneeLevel, so its direction points down the slope; callers use that direction, and the
        /// gable routine also mirrors the line.
        /// </summary>
        private Line GetBottomRoofLine()
        {
            double yEnd = VerticalGridLines.FirstOrDefault().Item2.Y;
            double yStart = VerticalGridLines.FirstOrDefault().Item1.Y;
            if (IsGable)
            {
                // For a grid line from Y 0 to Y 12000, the line starts at Y 6000 and covers only
                // one half of the gable.
                yStart = (yStart + yEnd) / 2;
            }
            double xStart = VerticalGridLines.FirstOrDefault().Item1.X;
            double xEnd = VerticalGridLines.FirstOrDefault().Item2.X;

            return Line.CreateBound(new XYZ(xStart, yStart, mmApexLevel), new XYZ(xEnd, yEnd, mmKneeLevel));
        }

        /// <summary>
        /// Every returned line lies at the given Y and Z and runs along X.
        /// </summary>
        private List<Line> GetPurlinLines(double Y, double Z)
        {
            List<Line> pLines = new List<Line>();
            double line_xStart = HorizontalGridLines.FirstOrDefault().Item1.X;
            double line_xEnd = HorizontalGridLines.FirstOrDefault().Item2.X;
            // One segment per bay. With grid lines at X 0, 6000 and 12000, columns at 0 and 12000,
            // End_mmWidth 200 and Main_mmWidth 300, this gives 100→5850 and 6150→11900. With fewer
            // than two grid lines the result is empty.
            if (Purlins.IsBetRafters)
            {
                for (int i = 0; i < VerticalGridLines.Count - 1; i++)
                {
                    XYZ p1, p2; 
                    if(i == 0)
                    {
                        p1 = new XYZ(VerticalColumnLocation.FirstOrDefault().Item1.X + End_mmWidth / 2.0, Y, Z);
                        // When there is only one bay, the first bay is also the last, so it ends
                        // at the last column instead of at a grid line.
                        p2 = i == VerticalGridLines.Count - 2 ? new XYZ(VerticalColumnLocation.LastOrDefault().Item1.X - End_mmWidth / 2.0, Y, Z) : new XYZ(VerticalGridLines[i + 1].Item1.X - Main_mmWidth / 2, Y, Z);
                    }
                    else if(i == VerticalGridLines.Count - 2)
                    {
                        p1 = new XYZ(VerticalGridLines[i].Item1.X + Main_mmWidth / 2, Y, Z);
                        p2 = new XYZ(VerticalColumnLocation.LastOrDefault().Item1.X - End_mmWidth / 2.0, Y, Z);
                    }
                    else
                    {
                        p1 = new XYZ(VerticalGridLines[i].Item1.X + Main_mmWidth / 2, Y, Z);
                        p2 = new XYZ(VerticalGridLines[i + 1].Item1.X - Main_mmWidth / 2, Y, Z);
                    }
                    pLines.Add(Line.CreateBound(p1, p2));
                }
            }
            else
            {
                // Not between rafters: one continuous line over the full span of the first
                // horizontal grid line.
                XYZ p1 = new XYZ(line_xStart, Y, Z);
                XYZ p2 = new XYZ(line_xEnd, Y, Z);
                pLines.Add(Line.CreateBound(p1, p2));
            }
            return pLines;
        }

        /// <summary>
        /// Builds the slope running from the ridge toward the lower face: an apex purlin, a knee
        /// reference purlin, an eave purlin, evenly spaced purlins between them, edge purlins and
        /// overhang purlins. It stores these under Top and mirrors them across the ridge to get
        /// Bottom.
        /// </summary>
        private Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> GetGablePurlinDict()
        {
            Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> dict = new Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>>();
            double Pitch = RoofPitch;
            double BottomSpacing = Purlins.BottomSpacing;
            double TopSpacing = Purlins.TopSpacing;
            double PurlinSpacing = Purlins.PurlinSpacing;
            double ApexSpacing = Purlins.ApexSpacing;


            double xStart = HorizontalGridLines.FirstOrDefault().Item1.X;
            double xEnd = HorizontalGridLines.FirstOrDefault().Item2.X;
            // Outer faces of the first column pair: Item2's Y less half the depth, and Item1's Y
            // plus half the depth.
            double lowerFace = VerticalColumnLocation.FirstOrDefault().Item2.Y - (VerticalColumnLocation.FirstOrDefault().Item3 / 2);
            double higherFace = VerticalColumnLocation.FirstOrDefault().Item1.Y + (VerticalColumnLocation.FirstOrDefault().Item3 / 2);
            if (IsGable)
            {
                // For a gable, higherFace becomes the ridge line in plan, halfway between the two
                // faces.
                higherFace = (higherFace + lowerFace) / 2;
            }
            double Zapex = mmApexLevel;

            // When purlins sit on their lower face, each slope distance is shortened by half the
            // purlin width.
            double differenceHeight = Purlins.IsLowerFace ? NormalPurlinWidth / 2 : 0;
            List<Line> Lines = new List<Line>();
            Dictionary<PurlinType, List<Line>> topPurlins = new Dictionary<PurlinType, List<Line>>();
            // A vertical plane through the ridge, parallel to X; the three points are collinear,
            // and the plane cannot be built, if xStart equals xEnd or Zapex is zero.
            Plane MirrorPlane = Plane.CreateByThreePoints(new XYZ(xStart, higherFace, 0), new XYZ(xEnd, higherFace, 0), new XYZ(xStart, higherFace, Zapex));

            // Slope distance from the ridge converted to plan. With ApexSpacing 300,
            // differenceHeight 0 and pitch 10°: plan 295.4 and drop 52.1 (300 × sin 10°).
            double DistInXY = ApexSpacing * Math.Cos(Pitch * Math.PI / 180) - differenceHeight * Math.Cos(Pitch * Math.PI / 180);
            double purlinZ = Zapex - DistInXY * Math.Tan(Pitch * Math.PI / 180);
            Lines.AddRange(GetPurlinLines(higherFace - DistInXY, purlinZ));


            // Adds TopSpacing along the slope below the apex purlin; this purlin is the upper
            // reference for the evenly spaced run.
            DistInXY = DistInXY + TopSpacing * Math.Cos(Pitch * Math.PI / 180);
            purlinZ = Zapex - DistInXY * Math.Tan(Pitch * Math.PI / 180);
            double purlinKnee_RefPtLocationY = higherFace - DistInXY;
            double purlinKnee_RefPtLocationZ = purlinZ;
            Lines.AddRange(GetPurlinLines(higherFace - DistInXY, purlinZ));


            // Measured from the lower face: the plan distance from the ridge, less BottomSpacing
            // (and differenceHeight) up the slope.
            DistInXY = higherFace - lowerFace - BottomSpacing * Math.Cos(Pitch * Math.PI / 180) - differenceHeight * Math.Cos(Pitch * Math.PI / 180);
            purlinZ = Zapex - DistInXY * Math.Tan(Pitch * Math.PI / 180);
            double purlinEave_RefPtLocationY = higherFace - DistInXY;
            Lines.AddRange(GetPurlinLines(higherFace - DistInXY, purlinZ));

            // Raises the count until each gap fits within PurlinSpacing in plan. With a 5000 gap
            // and a limit of 1800: 5000 and then 2500 are too large, and 1666.7 fits at a count of
            // 3, giving 2 intermediate purlins. A gap at or below the limit adds none.
            double totalPurlinCount = 1;
            double distPerPurlinXY = purlinKnee_RefPtLocationY - purlinEave_RefPtLocationY;
            while (distPerPurlinXY > (PurlinSpacing * Math.Cos(Pitch * Math.PI / 180)))
            {
                totalPurlinCount = totalPurlinCount + 1;
                distPerPurlinXY = (purlinKnee_RefPtLocationY - purlinEave_RefPtLocationY) / totalPurlinCount;
            }
            for (int i = 0; i < totalPurlinCount - 1; i++)
            {
                // DistInXY holds a Z level here, dropped from the knee reference purlin by the
                // tangent of the pitch.
                DistInXY = purlinKnee_RefPtLocationZ - ((i + 1) * distPerPurlinXY * Math.Tan(Pitch * Math.PI / 180));
                Lines.AddRange(GetPurlinLines(purlinKnee_RefPtLocationY - ((i + 1) * distPerPurlinXY), DistInXY));
            }
            // ToList copies the list because Lines is cleared and reused for the next group.
            topPurlins.Add(PurlinType.Normal, Lines.ToList());
            //GetEdge Purlins at Bottom
            Lines.Clear();
            // The unit downhill direction of this half of the roof, reused later for the edge and
            // overhang points.
            Line GridLine = GetBottomRoofLine();
            XYZ RoofLineBottom = GridLine.Direction.Normalize();
            double lowerFaceColumn = VerticalColumnLocation.FirstOrDefault().Item2.Y - (VerticalColumnLocation.FirstOrDefault().Item3 / 2);
            double distPurlinLowerFace = (higherFace - lowerFaceColumn) / Math.Cos(Pitch * Math.PI / 180);
            // Midpoint of the first grid line, raised by mmApexLevel; walking down the slope from
            // it gives the roof Z at the lower face.
            XYZ MidPointOfRoof = ((VerticalGridLines.FirstOrDefault().Item1 + VerticalGridLines.FirstOrDefault().Item2) / 2) + XYZ.BasisZ * mmApexLevel;
            XYZ StartPointRoofLine = (MidPointOfRoof + (RoofLineBottom * distPurlinLowerFace));
            // Only the Z of the walked point is used; Y is set half an edge width inside the lower
            // face.
            Lines.AddRange(GetPurlinLines(lowerFaceColumn + EdgePurlinWidth / 2, StartPointRoofLine.Z));
            topPurlins.Add(PurlinType.Edge, Lines.ToList());
            //Mirror over Ridge
            Dictionary<PurlinType, List<Line>> bottomPurlins = new Dictionary<PurlinType, List<Line>>();
            // Bottom's Normal and Edge lists are mirror images of Top's taken at this point, so
            // edge purlins added to Top later are not mirrored.
            bottomPurlins.Add(PurlinType.Normal, topPurlins[PurlinType.Normal].Mirror(MirrorPlane).ToList());
            bottomPurlins.Add(PurlinType.Edge, topPurlins[PurlinType.Edge].Mirror(MirrorPlane).ToList());
            Lines.Clear();
            //overhang Bottom
            if (this.overhangBottom != 0)
            {
                // Slope length from the ridge to the lower face, the same value as
                // distPurlinLowerFace.
                double distPurlinZeroFace = (higherFace - lowerFace) / Math.Cos(Pitch * Math.PI / 180);
                XYZ dirYArrangedStrtPt = MidPointOfRoof + (RoofLineBottom * distPurlinZeroFace);

                double dist = (dirYArrangedStrtPt.Y - VerticalBeamLocation.FirstOrDefault().Item1.GetEndPointWithMinimumZ().Y) / Math.Cos(Pitch * Math.PI / 180);
                // Splits the overhang slope length evenly. With dist 2500 and PurlinSpacing 1200:
                // ceil(2.08) = 3 and the step is 833.3, so purlins go at 833.3 and 1666.7; the
                // loop places neither end.
                double totalCount = Math.Ceiling(dist / PurlinSpacing);
                double distToPlace = dist / totalCount;
                for (int i = 1; i < totalCount; i++)
                {
                    // The differenceHeight term moves each point back up the slope.
                    XYZ TopPt = dirYArrangedStrtPt + (RoofLineBottom * i * distToPlace) - (RoofLineBottom * (differenceHeight));
                    Lines.AddRange(GetPurlinLines(TopPt.Y, TopPt.Z));
                }
                List<Line> Additionals = new List<Line>();
                // An extra edge purlin half its width from the end point of the bottom beam line.
                XYZ pt1 = VerticalBeamLocation.FirstOrDefault().Item1.GetEndPoint(1);
                Additionals.AddRange(GetPurlinLines(pt1.Y+EdgePurlinWidth / 2, pt1.Z));
                topPurlins[PurlinType.Edge].AddRange(Additionals);
            }
            // Added even when overhangBottom is zero, so the OverHang key always exists, possibly
            // with an empty list.
            topPurlins.Add(PurlinType.OverHang, Lines.ToList());
            bottomPurlins.Add(PurlinType.OverHang, new List<Line>());
            // Orders by the start point's Y and then its X, so lines in the same row read from
            // left to right.
            bottomPurlins[PurlinType.Normal] = bottomPurlins[PurlinType.Normal].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            bottomPurlins[PurlinType.Edge] = bottomPurlins[PurlinType.Edge].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            bottomPurlins[PurlinType.OverHang] = bottomPurlins[PurlinType.OverHang].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            // The dictionary holds references to these lists, so the lines appended below still
            // appear in the result, after the already sorted entries.
            dict.Add(RoofPlanLocation.Bottom, bottomPurlins);
            Lines.Clear();
            //GetEdge Purlins at Top
            if (this.overhangTop != 0)
            {
                // The mirrored line points down the other half of the gable.
                RoofLineBottom = ExtensionMethods.Mirror(GridLine, MirrorPlane).Direction.Normalize();
                double distPurlinLowerFaceColumn = (higherFace - lowerFaceColumn) / Math.Cos(Pitch * Math.PI / 180);
                XYZ dirYArrangedStrtPt = MidPointOfRoof + (RoofLineBottom * distPurlinLowerFaceColumn);

                // Slope length from the mirrored lower face out to the top beam line.
                double dist = (VerticalBeamLocation.FirstOrDefault().Item2.GetEndPointWithMinimumZ().Y - dirYArrangedStrtPt.Y) / Math.Cos(Pitch * Math.PI / 180);
                double totalCount = Math.Ceiling(dist / PurlinSpacing);
                double distToPlace = dist / totalCount;
                for (int i = 1; i < totalCount; i++)
                {
                    XYZ TopPt = dirYArrangedStrtPt + (RoofLineBottom * i * distToPlace) - (RoofLineBottom * differenceHeight);
                    Lines.AddRange(GetPurlinLines(TopPt.Y, TopPt.Z));
                }
                List<Line> Additionals = new List<Line>();
                // An extra edge purlin half its width inside the start point of the top beam line.
                XYZ pt1 = VerticalBeamLocation.FirstOrDefault().Item2.GetEndPoint(0);
                Additionals.AddRange(GetPurlinLines(pt1.Y-EdgePurlinWidth / 2, pt1.Z));
                bottomPurlins[PurlinType.Edge].AddRange(Additionals);
            }
            bottomPurlins[PurlinType.OverHang].AddRange(Lines);
            // The Top lists are sorted only after all their additions, unlike Bottom's.
            topPurlins[PurlinType.Normal] = topPurlins[PurlinType.Normal].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            topPurlins[PurlinType.Edge] = topPurlins[PurlinType.Edge].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            topPurlins[PurlinType.OverHang] = topPurlins[PurlinType.OverHang].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            dict.Add(RoofPlanLocation.Top, topPurlins);
            return dict;
        }

        /// <summary>
        /// Builds a single slope from the higher column face down to the lower one; no apex purlin
        /// is placed, and only the Bottom key is filled.
        /// </summary>
        private Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> GetMonoPurlinDict()
        {
            Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> dict = new Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>>();
            double Pitch = RoofPitch;
            double BottomSpacing = Purlins.BottomSpacing;
            double TopSpacing = Purlins.TopSpacing;
            double PurlinSpacing = Purlins.PurlinSpacing;
            double lowerFace = VerticalColumnLocation.FirstOrDefault().Item2.Y - (VerticalColumnLocation.FirstOrDefault().Item3 / 2);
            double higherFace = VerticalColumnLocation.FirstOrDefault().Item1.Y + (VerticalColumnLocation.FirstOrDefault().Item3 / 2);
            // Through GetPurlinsLinesDict this runs only when IsGable is false, so the midpoint
            // adjustment does not apply on that path.
            if (IsGable)
            {
                higherFace = (higherFace + lowerFace) / 2;
            }
            double Zapex = mmApexLevel;

            double differenceHeight = Purlins.IsLowerFace ? NormalPurlinWidth / 2 : 0;
            List<Line> line = new List<Line>();
            Dictionary<PurlinType, List<Line>> bottomPurlins = new Dictionary<PurlinType, List<Line>>();
            double currZ = Zapex;
            // Moves the apex level from the grid line to the higher face. For a grid at Y 10000, a
            // face at Y 9850 and pitch 10°, Zapex drops by 150 × tan 10° ≈ 26.4.
            double currY = VerticalGridLines.FirstOrDefault().Item1.Y - (VerticalColumnLocation.FirstOrDefault().Item1.Y + (VerticalColumnLocation.FirstOrDefault().Item3 / 2));
            Zapex -= currY * Math.Tan(Pitch * Math.PI / 180);
            currY = 0;
            // Distances from here on are measured in plan from the higher face, starting
            // TopSpacing down the slope.
            currY += TopSpacing * Math.Cos(Pitch * Math.PI / 180) - differenceHeight * Math.Cos(Pitch * Math.PI / 180);
            currZ = Zapex - (currY * Math.Tan(Pitch * Math.PI / 180));
            double purlinKnee_RefPtLocationY = higherFace - currY;
            double purlinKnee_RefPtLocationZ = currZ;
            line.AddRange(GetPurlinLines(higherFace - currY, currZ));



            // The eave purlin sits BottomSpacing up the slope from the lower face, as in the gable
            // routine.
            currY = higherFace - lowerFace - BottomSpacing * Math.Cos(Pitch * Math.PI / 180) - differenceHeight * Math.Cos(Pitch * Math.PI / 180);
            currZ = Zapex - (currY * Math.Tan(Pitch * Math.PI / 180));
            double purlinEave_RefPtLocationY = higherFace - currY;
            line.AddRange(GetPurlinLines(higherFace - currY, currZ));

            // Uses the same even-spacing search as the gable routine.
            double totalPurlinCount = 1;
            double distPerPurlinXY = purlinKnee_RefPtLocationY - purlinEave_RefPtLocationY;
            while (distPerPurlinXY > (PurlinSpacing * Math.Cos(Pitch * Math.PI / 180)))
            {
                totalPurlinCount = totalPurlinCount + 1;
                distPerPurlinXY = (purlinKnee_RefPtLocationY - purlinEave_RefPtLocationY) / totalPurlinCount;
            }
            for (int i = 0; i < totalPurlinCount - 1; i++)
            {
                currZ = purlinKnee_RefPtLocationZ - ((i + 1) * distPerPurlinXY * Math.Tan(Pitch * Math.PI / 180));
                line.AddRange(GetPurlinLines(purlinKnee_RefPtLocationY - ((i + 1) * distPerPurlinXY), currZ));
            }
            bottomPurlins.Add(PurlinType.Normal, line.ToList());
            //GetEdge Purlins at Bottom
            line.Clear();
            double distToCenterLine = VerticalColumnLocation.FirstOrDefault().Item2.Y - (VerticalColumnLocation.FirstOrDefault().Item3 / 2);
            // Slope length from the higher face to the lower face.
            double distPurlinOnHigherFaceInXY = (higherFace - distToCenterLine) / Math.Cos(Pitch * Math.PI / 180);
            // A point on the higher face at Zapex above the column's Item1; walking down the slope
            // from it gives the Z at the lower face.
            XYZ StartPointRoofLine = (VerticalColumnLocation.FirstOrDefault().Item1 + (XYZ.BasisY * (VerticalColumnLocation.FirstOrDefault().Item3 / 2)) + (XYZ.BasisZ * Zapex));
            XYZ finalPointRoofLine = StartPointRoofLine + (GetBottomRoofLine().Direction.Normalize() * distPurlinOnHigherFaceInXY);
            line.AddRange(GetPurlinLines(distToCenterLine + EdgePurlinWidth / 2, finalPointRoofLine.Z));
            //GetEdge Purlins at Top
            distToCenterLine = (VerticalColumnLocation.FirstOrDefault().Item1.Y) + ((VerticalColumnLocation.FirstOrDefault().Item3 / 2) - EdgePurlinWidth);
            finalPointRoofLine = StartPointRoofLine;
            line.AddRange(GetPurlinLines(distToCenterLine + EdgePurlinWidth / 2, finalPointRoofLine.Z));
            bottomPurlins.Add(PurlinType.Edge, line.ToList());
            line.Clear();
            // The bottom overhang is spaced the same way as in the gable routine, with the
            // direction recomputed through GetBottomRoofLine on each use.
            if (overhangBottom != 0)
            {
                line.Clear();
                double distPurlinOnHigherFaceInXYZ = (higherFace - lowerFace) / Math.Cos(Pitch * Math.PI / 180);
                XYZ dirYArrangedStrtPt = StartPointRoofLine + (GetBottomRoofLine().Direction.Normalize() * distPurlinOnHigherFaceInXYZ);

                double dist = (dirYArrangedStrtPt.Y - VerticalBeamLocation.FirstOrDefault().Item1.GetEndPointWithMinimumZ().Y) / Math.Cos(Pitch * Math.PI / 180);
                double totalCount = Math.Ceiling(dist / PurlinSpacing);
                double distToPlace = dist / totalCount;
                for (int i = 1; i < totalCount; i++)
                {
                    XYZ TopPt = dirYArrangedStrtPt + (GetBottomRoofLine().Direction.Normalize() * i * distToPlace) - (GetBottomRoofLine().Direction.Normalize() * differenceHeight);
                    line.AddRange(GetPurlinLines(TopPt.Y, TopPt.Z));
                }
                List<Line> Additionals = new List<Line>();
                XYZ pt1 = VerticalBeamLocation.FirstOrDefault().Item1.GetEndPoint(1);
                Additionals.AddRange(GetPurlinLines(pt1.Y+EdgePurlinWidth / 2, pt1.Z));
                bottomPurlins[PurlinType.Edge].AddRange(Additionals);
            }
            if (overhangTop != 0)
            {
                // Starts on the higher face, the same point as StartPointRoofLine.
                XYZ dirYArrangedStrtPt = (VerticalColumnLocation.FirstOrDefault().Item1 + (XYZ.BasisY * (VerticalColumnLocation.FirstOrDefault().Item3 / 2)) + (XYZ.BasisZ * Zapex));

                // Uses the Item2 beam line's endpoint with the highest Z, measured beyond the
                // higher face.
                double dist = (VerticalBeamLocation.FirstOrDefault().Item2.GetEndPointWithMaximumZ().Y - dirYArrangedStrtPt.Y) / Math.Cos(Pitch * Math.PI / 180);
                double totalCount = Math.Ceiling(dist / PurlinSpacing);
                double distToPlace = dist / totalCount;
                for (int i = 1; i < totalCount; i++)
                {
                    // Subtracting the downhill direction walks up the slope, past the higher face
                    // and out over the top overhang.
                    XYZ TopPt = dirYArrangedStrtPt - (GetBottomRoofLine().Direction.Normalize() * i * distToPlace) - (GetBottomRoofLine().Direction.Normalize() * differenceHeight);
                    line.AddRange(GetPurlinLines(TopPt.Y, TopPt.Z));
                }
                List<Line> Additionals = new List<Line>();
                XYZ  pt1 = VerticalBeamLocation.FirstOrDefault().Item2.GetEndPoint(0);
                Additionals.AddRange(GetPurlinLines(pt1.Y-EdgePurlinWidth / 2, pt1.Z));
                bottomPurlins[PurlinType.Edge].AddRange(Additionals);
            }
            // line is not cleared between the two overhang blocks, so both the bottom and top
            // overhang purlins land in this one list.
            bottomPurlins.Add(PurlinType.OverHang, line.ToList());
            bottomPurlins[PurlinType.Normal] = bottomPurlins[PurlinType.Normal].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            bottomPurlins[PurlinType.Edge] = bottomPurlins[PurlinType.Edge].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            bottomPurlins[PurlinType.OverHang] = bottomPurlins[PurlinType.OverHang].OrderBy(x => x.GetEndPoint(0).Y).ThenBy(x => x.GetEndPoint(0).X).ToList();
            dict.Add(RoofPlanLocation.Bottom, bottomPurlins);
            return dict;
        }


        /// <summary>
        /// Turns a plan distance into a slope length (1000 at 30° gives 1154.7) and moves that far
        /// along vector; the moved distance equals that length only when vector is a unit vector.
        /// </summary>
        private XYZ GetPointAtSlopeWithDistance(XYZ startPt, XYZ vector, double Pitch, double DistanceIn2DPlan)
        {
            double distInSlope = DistanceIn2DPlan / Math.Cos(Pitch * Math.PI / 180);
            return startPt + (vector * distInSlope);
        }

    }
}
