/*
 * Builds the centre lines of roof rafters for a Revit model from the column layout and grid lines
 * it is given, and returns each rafter with its section depth and width. The constructor copies
 * pitch, levels, overhangs, packing, gap and connection flags into fields. GetRafterLines then
 * picks a gable or mono routine, and each routine fills the shared VerticalBeamLocation list. Each
 * routine handles main rafters on interior columns, then end rafters on the first and last
 * columns, in single or double mode. The list is sorted by the X of each rafter's first line start
 * point and returned. Heights come from the horizontal Y distance to the first grid line times the
 * tangent of the pitch.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex.BuildingVerticesCalculator
{
    /// <summary>
    /// Each instance carries one building's inputs. GetRafterLines is its only entry point, and it
    /// writes its results into the VerticalBeamLocation field.
    /// </summary>
    internal class RafterVertixCalculator
    {
        /// <summary>
        /// Pitch in degrees. Every use converts it with Math.PI / 180, and its tangent gives the
        /// rise per unit of horizontal run along Y.
        /// </summary>
        private double RoofPitch;
        private double Main_Rafter_mmDepth;
        private double Main_mmWidth;
        private double End_Rafter_mmDepth;
        private double End_mmWidth;
        /// <summary>
        /// Read only by the gable routines. Half of it is added to the apex offset Y, so each
        /// half-rafter stops that much further from the ridge midline.
        /// </summary>
        private double RafterToRafterMemberSpacing;
        /// <summary>
        /// When this is true, or either overhang is non-zero, every routine takes its first branch.
        /// In that branch rafter ends are set at the column's outer half-extent plus overhang,
        /// rather than inset by VerminGap.
        /// </summary>
        private bool IsRafterToKneeCorner;
        private bool IsEndRafterSingle;
        private bool IsMainRafterSingle;
        private bool IsGable;
        private double KneeLevel;
        private double ApexLevel;
        private double OverhangToBack;
        private double OverhangToFront;
        /// <summary>
        /// Subtracted from every computed z. It lowers all rafter ends by the same amount, so the
        /// slope is unchanged.
        /// </summary>
        private double RafterPacking;
        /// <summary>
        /// Used only in the branch without overhang or knee corner. There it moves each rafter end
        /// inward from the column's half-extent by this amount.
        /// </summary>
        private double VerminGap;
        /// <summary>
        /// Only the first entry's Item1.Y and Item2.Y are read as the reference lines for slope
        /// heights. The exception is the overhang branch of mono double mode, which reads entry i
        /// for X.
        /// </summary>
        private List<Tuple<XYZ, XYZ, string>> VerticalGridLines= new List<Tuple<XYZ, XYZ, string>>();
        /// <summary>
        /// Item1 and Item2 are the two column points of one frame. The code treats Item1 as the
        /// north end and Item2 as the south end. Item3 is halved and applied along Y, and Item4 is
        /// not read here. Index 0 and the last index are the end frames; all others are main
        /// frames.
        /// </summary>
        private List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        /// <summary>
        /// Output accumulator. Item1 and Item2 are lines, and Item3 and Item4 are the depth and
        /// width of the section. Gable routines store the two half-rafters here, while mono
        /// routines store the same line in both slots.
        /// </summary>
        private List<Tuple<Line, Line, double,double>> VerticalBeamLocation = new List<Tuple<Line, Line,double ,double>>();
        /// <summary>
        /// The two lists are stored by reference, replacing the field initializers, so later
        /// changes the caller makes to them are visible here. kneeLevel and apexLevel are the base
        /// heights every z is computed from.
        /// </summary>
        public RafterVertixCalculator(VelmeBexDataModel velmeBexDataModel, List<Tuple<XYZ, XYZ, string>> verticalGridLines, List<Tuple<XYZ, XYZ,double, double>> verticalColumnLocation, double main_Rafter_mmDepth, double main_mmWidth, double end_Rafter_mmDepth, double end_mmWidth, double kneeLevel, double apexLevel) 
        {
            VerticalGridLines = verticalGridLines;
            VerticalColumnLocation = verticalColumnLocation;
            RoofPitch = velmeBexDataModel.ArchiticturalInfo.RoofPitch;
            Main_Rafter_mmDepth = main_Rafter_mmDepth;
            Main_mmWidth = main_mmWidth;
            End_Rafter_mmDepth = end_Rafter_mmDepth;
            End_mmWidth = end_mmWidth;
            RafterToRafterMemberSpacing = velmeBexDataModel.Connections.RafterToRafterMemberSpacing;
            IsRafterToKneeCorner = velmeBexDataModel.Connections.IsRafterToKneeCorner;
            IsEndRafterSingle = velmeBexDataModel.EndPortal.IsSingleRafter;
            IsMainRafterSingle = velmeBexDataModel.MainPortal.IsSingleRafter;
            IsGable = velmeBexDataModel.ArchiticturalInfo.IsGable;
            KneeLevel = kneeLevel;
            ApexLevel = apexLevel;
            OverhangToBack = velmeBexDataModel.ArchiticturalInfo.OverhangToBack;
            OverhangToFront = velmeBexDataModel.ArchiticturalInfo.OverhangToFront;
            RafterPacking= velmeBexDataModel.ArchiticturalInfo.RafterPacking;
            VerminGap = velmeBexDataModel.ArchiticturalInfo.VerminGap;
        }
        /// <summary>
        /// Fills VerticalBeamLocation through the gable or mono routines, then returns a new sorted
        /// list. Each routine appends to the field and does not clear it.
        /// </summary>
        public List<Tuple<Line, Line, double,double>> GetRafterLines()
        {
            if(IsGable)
            {
                // Gable: each rafter is two sloping lines that meet near the midpoint between the
                // frame's two column points.
                GetRafterInGableRoof();
            }
            else
            {
                // Mono: each rafter is one line falling from ApexLevel at the north end to
                // KneeLevel at the south end.
                GetRafterInMonoRoof();
            }
            // Orders rafters along the building by the X of the first line's start point. OrderBy
            // is stable, so rafters with equal X keep the order in which they were added, main
            // rafters before end rafters.
            return VerticalBeamLocation.OrderBy(x=>x.Item1.GetEndPoint(0).X).ToList();
        }
        /// <summary>
        /// Main rafters are always added before end rafters. Both the single and double modes are
        /// chosen independently from the portal settings.
        /// </summary>
        private void GetRafterInGableRoof()
        {
            if(IsMainRafterSingle)
            {
                GetGableMainRafterInSingleMode();
            }
            else
            {
                GetGableMainRafterInDoubleMode();
            }
            if (IsEndRafterSingle)
            {
                GetGableEndRafterInSingleMode();
            }
            else
            {
                GetGableEndRafterInDoubleMode();
            }
        }
        /// <summary>
        /// End frames of a gable roof with one rafter per frame. Each rafter is added as two
        /// half-lines sharing the same depth and width.
        /// </summary>
        private void GetGableEndRafterInSingleMode()
        {
            // Y is the horizontal distance each half stops short of the frame midpoint, and dy is
            // the matching drop on the slope. Example: depth 600, pitch 10°, spacing 20 gives Y =
            // 600 × 0.1736 + 10 ≈ 114.2 and dy ≈ 114.2 × 0.1763 ≈ 20.1.
            var Y = End_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180) + RafterToRafterMemberSpacing / 2;
            var dy = Y * Math.Tan(RoofPitch * Math.PI / 180);
            // If either overhang is set or the knee-corner flag is on, the ends run outward past
            // the columns. With zero overhangs and the flag on, the ends sit exactly at Item1.Y +
            // Item3 / 2 and Item2.Y − Item3 / 2.
            if (OverhangToBack!=0||OverhangToFront!=0||IsRafterToKneeCorner)
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    // Only index 0 and the last index are processed. With a single column entry,
                    // that entry is both, so it is processed once.
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    // Example: Item1.Y 10000, Item3 200, OverhangToBack 300 gives northEndY 10400,
                    // which is 400 beyond the column point.
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    // The list must hold at least one entry: FirstOrDefault returns null on an
                    // empty list, and reading Item1 then throws a NullReferenceException. A north
                    // end beyond the grid line makes y1 negative. At 45° with the example above,
                    // y1 = −400, so z1 falls 400 below KneeLevel.
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    // z1 and z3 place the outer ends on the slope through KneeLevel at the grid
                    // lines, and y2 is positive when the south end lies past the grid line. z2 is
                    // the height at both inner ends, lowered by dy so the shortened halves stay on
                    // the slope.
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    // The midpoint of the two column points gives the ridge position in X and Y.
                    // The XYZ operators add the points and divide by a scalar.
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    // The first line runs from Y south of the midpoint down to the south end; the
                    // second runs from the north end up to Y north of the midpoint. The two lines
                    // are kept 2·Y apart at the top.
                    var pointItem1beamKneeL = new XYZ(point2.X, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X, point2.Y + Y, z2);
                    // The last frame is appended and the first is inserted at the front. The final
                    // OrderBy in GetRafterLines re-sorts them in any case.
                    if (i == VerticalColumnLocation.Count - 1)
                    {
                        VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), End_Rafter_mmDepth, End_mmWidth));
                    }
                    else
                    {
                        VerticalBeamLocation.Insert(0, Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), End_Rafter_mmDepth, End_mmWidth));
                    }
                }
            }
            else
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    // No overhang and no knee corner, so the ends are pulled inward by half of
                    // Item3 plus VerminGap. Example: Item1.Y 10000, Item3 200, VerminGap 50 gives
                    // northEndY 9850. With the grid line at 10000 and a 10° pitch, y1 ≈ 150 ×
                    // 0.1763 ≈ 26.4 above KneeLevel.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap;
                    var southEndY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    var pointItem1beamKneeL = new XYZ(point2.X, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X, point2.Y + Y, z2);
                    if (i == VerticalColumnLocation.Count - 1)
                    {
                        VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), End_Rafter_mmDepth, End_mmWidth));
                    }
                    else
                    {
                        VerticalBeamLocation.Insert(0, Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), End_Rafter_mmDepth, End_mmWidth));
                    }
                }
            }
          
        }  
        /// <summary>
        /// Main frames of a gable roof with one rafter each. The geometry matches the end-frame
        /// routine but uses the main depth and width.
        /// </summary>
        private void GetGableMainRafterInSingleMode()
        {
            var Y = Main_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180) + RafterToRafterMemberSpacing / 2;
            var dy= Y*Math.Tan(RoofPitch * Math.PI / 180);
            if (OverhangToBack != 0 || OverhangToFront != 0 || IsRafterToKneeCorner)
            {
                // Interior indices only, from 1 to Count − 2. With fewer than three column
                // entries, no main rafters are produced.
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    var pointItem1beamKneeL = new XYZ(point2.X, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X, point2.Y + Y, z2);
                    // Appended in column order. The final sort in GetRafterLines sets the returned
                    // order.
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), Main_Rafter_mmDepth, Main_mmWidth));
                }

            }
            else
            {
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    // Inset ends, as in the end-frame routine. The same VerminGap applies at both
                    // north and south.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap;
                    var southEndY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    var pointItem1beamKneeL = new XYZ(point2.X, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), Main_Rafter_mmDepth, Main_mmWidth));
                }
            }
        }
        /// <summary>
        /// End frames of a gable roof with paired rafters. Each frame gives two rafters offset by
        /// half the end width on either side of its column X.
        /// </summary>
        private void GetGableEndRafterInDoubleMode()
        {
            var Y = End_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180) + RafterToRafterMemberSpacing / 2;
            var dy = Y * Math.Tan(RoofPitch * Math.PI / 180);
            if (OverhangToBack != 0 || OverhangToFront != 0 || IsRafterToKneeCorner)
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    // Minus End_mmWidth / 2 on every X puts this pair of half-lines on the lower-X
                    // side. The heights and Y positions are shared with the other rafter of the
                    // pair.
                    var pointItem1beamKneeL = new XYZ(point2.X - End_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X - End_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X - End_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X - End_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), End_Rafter_mmDepth, End_mmWidth));
                    // The second rafter mirrors the first at +End_mmWidth / 2. The two rafters are
                    // therefore one full width apart, centre to centre.
                    var pointItem1beamKneeL2 = new XYZ(point2.X + End_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL2 = new XYZ(VerticalColumnLocation[i].Item2.X + End_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR2 = new XYZ(VerticalColumnLocation[i].Item1.X + End_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR2 = new XYZ(point2.X + End_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL2, pointItem2beamKneeL2), Line.CreateBound(pointItem1beamKneeR2, pointItem2beamKneeR2), End_Rafter_mmDepth, End_mmWidth));
                }
            }
            else
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    // Inset ends for the paired end rafters. The same Y, dy and z values as in the
                    // single mode are reused.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap;
                    var southEndY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    var pointItem1beamKneeL = new XYZ(point2.X - End_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X - End_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X - End_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X - End_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), End_Rafter_mmDepth, End_mmWidth));
                    var pointItem1beamKneeL2 = new XYZ(point2.X + End_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL2 = new XYZ(VerticalColumnLocation[i].Item2.X + End_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR2 = new XYZ(VerticalColumnLocation[i].Item1.X + End_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR2 = new XYZ(point2.X + End_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL2, pointItem2beamKneeL2), Line.CreateBound(pointItem1beamKneeR2, pointItem2beamKneeR2), End_Rafter_mmDepth, End_mmWidth));
                }
            }
        }
        /// <summary>
        /// Main frames of a gable roof with paired rafters, offset by ±Main_mmWidth / 2 in X.
        /// Interior indices only.
        /// </summary>
        private void GetGableMainRafterInDoubleMode()
        {
            var Y = Main_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180) + RafterToRafterMemberSpacing / 2;
            var dy = Y * Math.Tan(RoofPitch * Math.PI / 180);
            if (OverhangToBack != 0 || OverhangToFront != 0 || IsRafterToKneeCorner)
            {
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    // Lower-X rafter of the pair. The higher-X twin follows, and both carry the
                    // main depth and width.
                    var pointItem1beamKneeL = new XYZ(point2.X - Main_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X - Main_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X - Main_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X - Main_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), Main_Rafter_mmDepth, Main_mmWidth));
                    var pointItem1beamKneeL2 = new XYZ(point2.X + Main_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL2 = new XYZ(VerticalColumnLocation[i].Item2.X + Main_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR2 = new XYZ(VerticalColumnLocation[i].Item1.X + Main_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR2 = new XYZ(point2.X + Main_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL2, pointItem2beamKneeL2), Line.CreateBound(pointItem1beamKneeR2, pointItem2beamKneeR2), Main_Rafter_mmDepth, Main_mmWidth));
                }
            }
            else
            {
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    // Inset ends pulled in by half of Item3 plus VerminGap. Both halves of both
                    // rafters share these Y positions.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap;
                    var southEndY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = KneeLevel + y1 - RafterPacking;
                    var z2 = ApexLevel - RafterPacking-dy;
                    var z3 = KneeLevel - y2 - RafterPacking;
                    var point1 = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                    var point2 = new XYZ(point1.X, point1.Y, z2);
                    var pointItem1beamKneeL = new XYZ(point2.X - Main_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL = new XYZ(VerticalColumnLocation[i].Item2.X - Main_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR = new XYZ(VerticalColumnLocation[i].Item1.X - Main_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR = new XYZ(point2.X - Main_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL, pointItem2beamKneeL), Line.CreateBound(pointItem1beamKneeR, pointItem2beamKneeR), Main_Rafter_mmDepth, Main_mmWidth));
                    var pointItem1beamKneeL2 = new XYZ(point2.X + Main_mmWidth / 2, point2.Y - Y, z2);
                    var pointItem2beamKneeL2 = new XYZ(VerticalColumnLocation[i].Item2.X + Main_mmWidth / 2, southEndY, z3);
                    var pointItem1beamKneeR2 = new XYZ(VerticalColumnLocation[i].Item1.X + Main_mmWidth / 2, northEndY, z1);
                    var pointItem2beamKneeR2 = new XYZ(point2.X + Main_mmWidth / 2, point2.Y + Y, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1beamKneeL2, pointItem2beamKneeL2), Line.CreateBound(pointItem1beamKneeR2, pointItem2beamKneeR2), Main_Rafter_mmDepth, Main_mmWidth));
                }
            }
        }
        /// <summary>
        /// Same selection as the gable path: main rafters first, then end rafters. Each uses its
        /// own single or double flag.
        /// </summary>
        private void GetRafterInMonoRoof()
        {
            if (IsMainRafterSingle)
            {
                GetMonoMainRafterInSingleMode();
            }
            else
            {
                GetMonoMainRafterInDoubleMode();
            }
            if (IsEndRafterSingle)
            {
                GetMonoEndRafterInSingleMode();
            }
            else
            {
                GetMonoEndRafterInDoubleMode();
            }
        }
        /// <summary>
        /// End frames of a mono roof with one rafter each. The rafter falls from ApexLevel at the
        /// north end to KneeLevel at the south end.
        /// </summary>
        private void GetMonoEndRafterInSingleMode()
        {
            // Unlike the gable routines, Y has no spacing term. It is used only in the inset
            // branch, to pull the north end back further.
            var Y = End_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180);
            if(OverhangToBack!=0||OverhangToFront!=0||IsRafterToKneeCorner)
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    // A north overhang beyond the grid line makes y1 negative, which lifts z1
                    // above ApexLevel. A south overhang makes y2 positive, which drops z2 below
                    // KneeLevel, so the line continues one slope.
                    var z1 = ApexLevel - y1  - RafterPacking;
                    var z2 = KneeLevel - y2 - RafterPacking;
                    var pointItem1 = new XYZ(VerticalColumnLocation[i].Item1.X, northEndY, z1);
                    var pointItem2 = new XYZ(VerticalColumnLocation[i].Item2.X, southEndY, z2);
                    // A mono rafter is a single line, stored in both tuple slots so the output
                    // shape matches the gable case.
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), End_Rafter_mmDepth, End_mmWidth));
                }
            }
            else
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    // The north end is set back a further Y from the inset face. Example: depth
                    // 600 at 10° gives Y ≈ 104.2, so with the face at 9850 and the grid line at
                    // 10000 the end is at ≈ 9745.8.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap -Y ;
                    var northFaceY = VerticalColumnLocation[i].Item1.Y  - VerticalColumnLocation[i].Item3 / 2 - VerminGap ;
                    var y1 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y -northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    // Both distances are taken as absolute values from the first grid line's
                    // Item1.Y. Continuing the example: y1 ≈ 254.2 × 0.1763 ≈ 44.8 and y2 ≈ 150 ×
                    // 0.1763 ≈ 26.4.
                    var y2 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y - northFaceY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = ApexLevel - y1 - RafterPacking;
                    // The south height reuses the north inset y2, raising it above KneeLevel. This
                    // differs from the overhang branch, which measures the south end from Item2.Y.
                    var z2 = KneeLevel + y2 - RafterPacking;
                    var pointItem1 = new XYZ(VerticalColumnLocation[i].Item1.X, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y, z1);
                    // The north point repeats the northEndY formula inline. The south point is
                    // inset by half of Item3 plus VerminGap from Item2.Y, without the extra Y.
                    var pointItem2 = new XYZ(VerticalColumnLocation[i].Item2.X, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), End_Rafter_mmDepth, End_mmWidth));
                }
            }
           
        }
        /// <summary>
        /// Main frames of a mono roof with one rafter each. Interior indices only, using the main
        /// depth and width.
        /// </summary>
        private void GetMonoMainRafterInSingleMode()
        {
            var Y = Main_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180);
            if (OverhangToBack != 0 || OverhangToFront != 0 || IsRafterToKneeCorner)
            {
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    // Ends extend outward by half of Item3 plus the respective overhang. The
                    // heights then follow the single slope from ApexLevel to KneeLevel.
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = ApexLevel - y1 - RafterPacking;
                    var z2 = KneeLevel - y2 - RafterPacking;
                    var pointItem1 = new XYZ(VerticalColumnLocation[i].Item1.X, northEndY, z1);
                    var pointItem2 = new XYZ(VerticalColumnLocation[i].Item2.X, southEndY, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), Main_Rafter_mmDepth, Main_mmWidth));
                }

            }
            else
            {
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    // Inset branch: the north end is set back by Y as well, as in the mono
                    // end-frame routine.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap-Y;
                    var northFaceY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap;
                    var y1 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y - northFaceY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = ApexLevel - y1 - RafterPacking;
                    var z2 = KneeLevel + y2 - RafterPacking;
                    var pointItem1 = new XYZ(VerticalColumnLocation[i].Item1.X, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y, z1);
                    var pointItem2 = new XYZ(VerticalColumnLocation[i].Item2.X, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), Main_Rafter_mmDepth, Main_mmWidth));
                }
            }

        }
        /// <summary>
        /// End frames of a mono roof with paired rafters at ±End_mmWidth / 2 from the column X.
        /// Each is one line stored in both slots.
        /// </summary>
        private void GetMonoEndRafterInDoubleMode()
        {
            var Y = End_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180);
            if (OverhangToBack != 0 || OverhangToFront != 0 || IsRafterToKneeCorner)
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = ApexLevel - y1  - RafterPacking;
                    var z2 = KneeLevel  - y2 - RafterPacking;
                    // Lower-X rafter. The higher-X rafter added next shares its Y positions and
                    // heights.
                    var pointItem1 = new XYZ(VerticalColumnLocation[i].Item1.X - End_mmWidth / 2, northEndY, z1);
                    var pointItem2 = new XYZ(VerticalColumnLocation[i].Item2.X - End_mmWidth / 2, southEndY, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), End_Rafter_mmDepth, End_mmWidth));
                    var pointItem12 = new XYZ(VerticalColumnLocation[i].Item1.X + End_mmWidth / 2, northEndY, z1);
                    var pointItem22 = new XYZ(VerticalColumnLocation[i].Item2.X + End_mmWidth / 2, southEndY, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem12, pointItem22), Line.CreateBound(pointItem12, pointItem22), End_Rafter_mmDepth, End_mmWidth));
                }
            }
            else
            {
                for (int i = 0; i < VerticalColumnLocation.Count; i++)
                {
                    if (i != 0 && i != VerticalColumnLocation.Count - 1) continue;
                    // Inset branch: north end set back by the column half-extent, VerminGap and Y.
                    // The heights follow the same steps as the single mode.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y;
                    var northFaceY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap ;
                    var y1 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y - northFaceY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = ApexLevel - y1 - RafterPacking;
                    var z2 = KneeLevel + y2 - RafterPacking;
                    var pointItem1 = new XYZ(VerticalColumnLocation[i].Item1.X - End_mmWidth / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y, z1);
                    var pointItem2 = new XYZ(VerticalColumnLocation[i].Item2.X - End_mmWidth / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), End_Rafter_mmDepth, End_mmWidth));
                    var pointItem12 = new XYZ(VerticalColumnLocation[i].Item1.X + End_mmWidth / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y, z1);
                    var pointItem22 = new XYZ(VerticalColumnLocation[i].Item2.X + End_mmWidth  / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem12, pointItem22), Line.CreateBound(pointItem12, pointItem22), End_Rafter_mmDepth, End_mmWidth));
                }
            }
        }
        /// <summary>
        /// Main frames of a mono roof with paired rafters at ±Main_mmWidth / 2. Interior indices
        /// only.
        /// </summary>
        private void GetMonoMainRafterInDoubleMode()
        {
            var Y = Main_Rafter_mmDepth * Math.Sin(RoofPitch * Math.PI / 180);
            if (OverhangToBack != 0 || OverhangToFront != 0 || IsRafterToKneeCorner)
            {
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    var northEndY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 + OverhangToBack;
                    var southEndY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - OverhangToFront;
                    var y1 = (VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = (VerticalGridLines.FirstOrDefault().Item2.Y - southEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = ApexLevel - y1 - RafterPacking;
                    var z2 = KneeLevel - y2 - RafterPacking;
                    // The overhang branch takes X from VerticalGridLines[i], not from the column
                    // entry. VerticalGridLines must therefore have an entry at every interior
                    // column index, or indexing throws an ArgumentOutOfRangeException.
                    var pointItem1 = new XYZ(VerticalGridLines[i].Item1.X - Main_mmWidth / 2, northEndY, z1);
                    var pointItem2 = new XYZ(VerticalGridLines[i].Item2.X - Main_mmWidth / 2, southEndY, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), Main_Rafter_mmDepth, Main_mmWidth));
                    // Higher-X twin, also placed from grid line i. The heights are shared with the
                    // lower-X rafter.
                    var pointItem12 = new XYZ(VerticalGridLines[i].Item1.X + Main_mmWidth / 2, northEndY, z1);
                    var pointItem22 = new XYZ(VerticalGridLines[i].Item2.X + Main_mmWidth / 2, southEndY, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem12, pointItem22), Line.CreateBound(pointItem12, pointItem22), Main_Rafter_mmDepth, Main_mmWidth));
                }

            }
            else
            {
                for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                {
                    // The inset branch takes X from the column entry. The north end is set back by
                    // half of Item3, VerminGap and Y, as in the other mono routines.
                    var northEndY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y;
                    var northFaceY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap;
                    var y1 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y - northEndY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var y2 = Math.Abs(VerticalGridLines.FirstOrDefault().Item1.Y - northFaceY) * Math.Abs(Math.Tan(RoofPitch * Math.PI / 180));
                    var z1 = ApexLevel - y1 - RafterPacking;
                    var z2 = KneeLevel + y2 - RafterPacking;
                    var pointItem1 = new XYZ(VerticalColumnLocation[i].Item1.X - Main_mmWidth / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y, z1);
                    var pointItem2 = new XYZ(VerticalColumnLocation[i].Item2.X - Main_mmWidth / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem1, pointItem2), Line.CreateBound(pointItem1, pointItem2), Main_Rafter_mmDepth, Main_mmWidth));
                    // Higher-X twin of the inset pair. It is appended after the lower-X rafter,
                    // and the final sort keeps them in X order.
                    var pointItem12 = new XYZ(VerticalColumnLocation[i].Item1.X + Main_mmWidth / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - VerminGap - Y, z1);
                    var pointItem22 = new XYZ(VerticalColumnLocation[i].Item2.X + Main_mmWidth / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + VerminGap, z2);
                    VerticalBeamLocation.Add(Tuple.Create(Line.CreateBound(pointItem12, pointItem22), Line.CreateBound(pointItem12, pointItem22), Main_Rafter_mmDepth, Main_mmWidth));
                }
            }

        }
    }
}
