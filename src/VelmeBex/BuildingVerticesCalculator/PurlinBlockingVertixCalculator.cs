/*
 * Computes blocking lines that run between neighbouring purlin levels on a roof plane, placed
 * along X between consecutive column positions. Purlins are grouped by the Z of their start point
 * into levels ordered from the top down. At each blocking X, a line runs from each level to the
 * next, with Y taken from that level's first purlin and offset for edge purlins. Each line is then
 * trimmed so it ends at purlin faces. Gable roofs add top-plane lines before bottom-plane lines;
 * other roofs use only the bottom plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace VelmeBex.BuildingVerticesCalculator;

internal class PurlinBlockingVertixCalculator
{
    double PurlinBlockingSpacing { get; set; }
    double KneeLevel { get; set; }
    double ApexLevel { get; set; }
    double EdgePurlinWidth { get; set; }
    double NormalPurlinWidth { get; set; }
    Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> roofLocation_Purlins { get; set; }
    bool IsGable { get; set; } = false;
    /// <summary>
    /// Item1.X of each tuple is a column position along X. The first tuple's Item1.Y, Item2.Y and
    /// Item3 also set which edge purlins are used.
    /// </summary>
    List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();

    public PurlinBlockingVertixCalculator(List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation, double mmKneeLevel, double mmApexLevel, double PurlinBlockingSpacing, bool IsGable, Dictionary<RoofPlanLocation, Dictionary<PurlinType, List<Line>>> roofLocation_Purlins, double EdgePurlinWidth, double NormalPurlinWidth)
    {
        this.VerticalColumnLocation = VerticalColumnLocation;
        this.KneeLevel = mmKneeLevel;
        this.ApexLevel = mmApexLevel;
        this.PurlinBlockingSpacing = PurlinBlockingSpacing;
        this.IsGable = IsGable;
        this.roofLocation_Purlins = roofLocation_Purlins;
        this.EdgePurlinWidth = EdgePurlinWidth;
        this.NormalPurlinWidth = NormalPurlinWidth;
    }
    Dictionary<(double, PurlinType), List<Line>> GetgroupedDict(RoofPlanLocation planLocation)
    {
        // An edge purlin is kept only if its start Y lies within the first column's span, widened
        // by half of Item3 on each side.
        var edgeUpperEnd = VerticalColumnLocation.FirstOrDefault().Item1.Y + VerticalColumnLocation.FirstOrDefault().Item3 / 2;
        var edgeLowerEnd = VerticalColumnLocation.FirstOrDefault().Item2.Y - VerticalColumnLocation.FirstOrDefault().Item3 / 2;
        var PurlinLines = new Dictionary<(double, PurlinType), List<Line>>();

        var purlinDic = roofLocation_Purlins[planLocation];
        purlinDic[PurlinType.Normal].GroupBy(x => x.GetEndPoint(0).Z).OrderByDescending(x => x.Key).ToList().ForEach(x =>
        {
            PurlinLines.Add((x.Key, PurlinType.Normal), x.ToList());
        });
        purlinDic[PurlinType.Edge].Where(x => x.GetEndPoint(0).Y <= edgeUpperEnd && x.GetEndPoint(0).Y >= edgeLowerEnd).GroupBy(x => x.GetEndPoint(0).Z).OrderByDescending(x => x.Key).ToList().ForEach(x =>
        {
            PurlinLines.Add((x.Key, PurlinType.Edge), x.ToList());
        });
        // Sorting by key orders the levels from highest Z down, and PurlinType breaks ties at
        // equal Z. GetBlockingLines pairs entries by their position in this order.
        PurlinLines = PurlinLines.OrderByDescending(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
        return PurlinLines;
    }

    public List<Line> GetPurlinBlockingVertixLines()
    {
        var lowDic = GetgroupedDict(RoofPlanLocation.Bottom);
        var topDic = roofLocation_Purlins.ContainsKey(RoofPlanLocation.Top) ? GetgroupedDict(RoofPlanLocation.Top) : new Dictionary<(double, PurlinType), List<Line>>();
        List<Line> result = new List<Line>();
        for (int i = 0; i < VerticalColumnLocation.Count - 1; i++)
        {
            double remainingDistance = VerticalColumnLocation[i + 1].Item1.X - VerticalColumnLocation[i].Item1.X;
            // Rounding the count up keeps the step at or below PurlinBlockingSpacing. For example,
            // columns 5000 apart with spacing 1200 give k = 5 and a step of 1000, so blocking
            // falls at 1000, 2000, 3000 and 4000 past column i. The column positions themselves
            // get no blocking, and a zero or negative distance gives none.
            double k = Math.Ceiling(remainingDistance / PurlinBlockingSpacing);
            double xValueToAdd = remainingDistance / k;
            for (int j = 1; j < k; j++)
            {
                double xCorLine = (VerticalColumnLocation[i].Item1 + XYZ.BasisX * xValueToAdd * j).X;
                if (!IsGable)
                {
                    result.AddRange(GetBlockingLines(lowDic, xCorLine, false));
                    continue;
                }
                result.AddRange(GetBlockingLines(topDic, xCorLine, true));
                result.AddRange(GetBlockingLines(lowDic, xCorLine, false));
            }
        }
        return result;
    }

    List<Line> GetBlockingLines(Dictionary<(double, PurlinType), List<Line>> PurlinLinesDic, double X, bool IsTopPurlins)
    {
        List<Line> linesToAdd = new List<Line>();
        // Each adjacent pair of levels gives one line, so fewer than two levels give an empty
        // list.
        for (int i = 0; i < PurlinLinesDic.Count - 1; i++)
        {
            bool edgePurlinFlag = false;
            var upperPurlins = PurlinLinesDic.ElementAt(i);
            var lowerPurlins = PurlinLinesDic.ElementAt(i + 1);
            XYZ upperXYZ = upperPurlins.Key.Item2 == PurlinType.Edge ? new XYZ(X, upperPurlins.Value.FirstOrDefault().GetEndPoint(0).Y + EdgePurlinWidth / 2, upperPurlins.Key.Item1) : new XYZ(X, upperPurlins.Value.FirstOrDefault().GetEndPoint(0).Y, upperPurlins.Key.Item1);
            // An edge purlin's Y shifts by half EdgePurlinWidth. As the upper end it moves up. As
            // the lower end it moves up on the top plane and down on the bottom plane.
            XYZ LowerXYZ = lowerPurlins.Key.Item2 == PurlinType.Edge ? IsTopPurlins ? new XYZ(X, lowerPurlins.Value.FirstOrDefault().GetEndPoint(0).Y + EdgePurlinWidth / 2, lowerPurlins.Key.Item1) : new XYZ(X, lowerPurlins.Value.FirstOrDefault().GetEndPoint(0).Y - EdgePurlinWidth / 2, lowerPurlins.Key.Item1) : new XYZ(X, PurlinLinesDic.ElementAt(i + 1).Value.FirstOrDefault().GetEndPoint(0).Y, lowerPurlins.Key.Item1);
            if (lowerPurlins.Key.Item2 == PurlinType.Edge)
                edgePurlinFlag = true;
            linesToAdd.Add(GetLineOnFaceOfPurlins(Line.CreateBound(upperXYZ, LowerXYZ), edgePurlinFlag));
        }
        return linesToAdd;
    }
    private Line GetLineOnFaceOfPurlins(Line line, bool isLowerPointAtEdgePurlin)
    {
        var direction = line.Direction.Normalize();
        var upperPoint = line.GetEndPoint(0);
        var lowerPoint = line.GetEndPoint(1);

        XYZ TopPointAtFace = upperPoint + direction * NormalPurlinWidth / 2;
        // Both ends move inward by half NormalPurlinWidth so the blocking spans face to face. The
        // lower end stays put when it sits on an edge purlin.
        XYZ LowerPointAtFace = !isLowerPointAtEdgePurlin ? lowerPoint - direction * NormalPurlinWidth / 2 : lowerPoint;

        return Line.CreateBound(TopPointAtFace, LowerPointAtFace);
    }
}
