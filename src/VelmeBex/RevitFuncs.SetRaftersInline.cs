/*
 * Places roof rafters as Revit structural framing on each portal frame. Sizes, pitch, overhangs
 * and packing come from _velmeBexDataModel, and frame positions come from the class lists
 * VerticalColumnLocation and VerticalGridLines. The method first looks up the main, end and purlin
 * family types and the knee and apex levels. It then works out depths, widths and a packing drop
 * in millimetres and branches on gable or skillion, single or double rafter, and overhang or none.
 * Interior frames get the main rafter type; the first and last frames get the end type. Each
 * placed member's millimetre geometry is also added to VerticalBeamLocation with its depth and
 * width.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        /// <summary>
        /// Builds every rafter in one pass and expects the caller to have filled
        /// VerticalColumnLocation and VerticalGridLines already. Every branch reads knee.Elevation,
        /// so a level whose name contains KNEE must exist, and every branch except skillion single
        /// rafters also needs an APEX level. Any branch that places rafters also needs at least one
        /// grid-line tuple. When a family type is not found, only that series is skipped and the
        /// rest still runs. The method calls Activate and Regenerate and places instances, so the
        /// document must be open for modification when it runs.
        /// </summary>
        private void SetRaftersInline()
        {
            string WallType = _velmeBexDataModel.ArchiticturalInfo.WallCladdingType;
            Autodesk.Revit.DB.FilteredElementCollector wallcollector = new Autodesk.Revit.DB.FilteredElementCollector(_doc).OfClass(typeof(Autodesk.Revit.DB.WallType));
            double WallWidth = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits((wallcollector.Where(x => x.Name == WallType).FirstOrDefault() as Autodesk.Revit.DB.WallType).Width, Autodesk.Revit.DB.UnitTypeId.Millimeters);

            // VerminGap is used as a clearance in the branches without overhang only, where it
            // pushes the rafter end past the column's half-width, for example 100 + 10 = 110 from
            // the column line.
            double Tolerance = _velmeBexDataModel.ArchiticturalInfo.VerminGap;
            // Both overhang values do two jobs: any non-zero value chooses the overhang geometry,
            // and the same values are also the Y distances the rafter ends run past the column
            // faces.
            double overhangToBack = _velmeBexDataModel.ArchiticturalInfo.OverhangToBack;
            double overhangToFront = _velmeBexDataModel.ArchiticturalInfo.OverhangToFront;

            // These flags become true when the section has no "b" parameter and its width is read
            // from "bf". Only the second member of a double rafter, or the last end rafter, reads
            // them to flip the section.
            bool isMainRafterCChannel = false;
            bool isEndRafterCChannel = false;

            // One collector of every loaded family type serves the main rafter, end rafter and
            // purlin lookups below, each matched on both family name and type name.
            IEnumerable<Autodesk.Revit.DB.FamilySymbol> allRafterFams = new Autodesk.Revit.DB.FilteredElementCollector(_doc).OfClass(typeof(Autodesk.Revit.DB.FamilySymbol)).WhereElementIsElementType().Cast<Autodesk.Revit.DB.FamilySymbol>();
            // FirstOrDefault returns null when no type matches both the family and type names from
            // MainPortal, and a null symbol skips the whole main-rafter block further down.
            Autodesk.Revit.DB.FamilySymbol symbol_MainRafter = allRafterFams.Where(o => o.FamilyName == _velmeBexDataModel.MainPortal.RafterFamily
            && o.Name == _velmeBexDataModel.MainPortal.RafterType).FirstOrDefault();
            // Same lookup for the end portal. A null result skips only the end-rafter block, so
            // the main rafters are still placed.
            Autodesk.Revit.DB.FamilySymbol symbol_EndRafter = allRafterFams.Where(o => o.FamilyName == _velmeBexDataModel.EndPortal.RafterFamily
            && o.Name == _velmeBexDataModel.EndPortal.RafterType).FirstOrDefault();

            // AsDouble returns the value in Revit internal units (feet), so it is converted on the
            // next line. If the symbol is found, it must have a "d" parameter; if no symbol is
            // found, the depth stays 0.
            double symbolMain_Depth = symbol_MainRafter?.LookupParameter("d").AsDouble() ?? 0;
            // Example: a "d" of about 0.984 ft converts to roughly 300 mm. Every later offset and
            // elevation is worked in millimetres.
            double symbolMain_D = symbol_MainRafter != null ? Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(symbolMain_Depth, Autodesk.Revit.DB.UnitTypeId.Millimeters) : 0;
            // The null-conditional chain gives null either when no symbol was found or when the
            // symbol has no "b" parameter. Both cases lead to the "bf" fallback below.
            double? symbolMain_WidthTest = symbol_MainRafter?.LookupParameter("b")?.AsDouble();
            double symbolMain_Width;
            // With no "b", the flange width "bf" is used instead and the section is treated as a
            // C-channel. The flag is also set when the symbol itself is null, but nothing reads it
            // then because the main block is skipped.
            if (symbolMain_WidthTest == null)
            {
                symbolMain_WidthTest = symbol_MainRafter?.LookupParameter("bf")?.AsDouble();
                isMainRafterCChannel = true;
            }
            // The cast needs one of "b" or "bf" to exist on a found symbol. The width in
            // millimetres is half-offset sideways in X to space the pair in double-rafter layouts.
            symbolMain_Width = symbol_MainRafter != null ? Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits((double)symbolMain_WidthTest, Autodesk.Revit.DB.UnitTypeId.Millimeters) : 0;

            // End-rafter depth, read and converted the same way as the main one. It feeds SEBase
            // and SEBaseCenter in the gable end block and base_ in the skillion end block.
            double symbolEnd_Depth = symbol_EndRafter?.LookupParameter("d").AsDouble() ?? 0;
            double symbolEnd_D = symbol_EndRafter != null ? Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(symbolEnd_Depth, Autodesk.Revit.DB.UnitTypeId.Millimeters) : 0;
            // End-rafter width probe, tried as "b" first and then "bf", which sets
            // isEndRafterCChannel the same way as for the main rafter.
            double? symbolEnd_WidthTest = symbol_EndRafter?.LookupParameter("b")?.AsDouble();
            double symbolEnd_Width;
            if (symbolEnd_WidthTest == null)
            {
                symbolEnd_WidthTest = symbol_EndRafter?.LookupParameter("bf")?.AsDouble();
                isEndRafterCChannel = true;
            }
            symbolEnd_Width = symbol_EndRafter != null ? Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits((double)symbolEnd_WidthTest, Autodesk.Revit.DB.UnitTypeId.Millimeters) : 0;

            double rafterPacking = _velmeBexDataModel.ArchiticturalInfo.RafterPacking;
            // The purlin type is looked up in the same collector. It matters only for working out
            // how far rafters drop to make room for purlins that sit on top of them.
            Autodesk.Revit.DB.FamilySymbol purlin = allRafterFams.Where(o => o.FamilyName == _velmeBexDataModel.Purlins.PurlinFamilyName
            && o.Name == _velmeBexDataModel.Purlins.PurlinFamilyType).FirstOrDefault();

            // Packing is overwritten here in every case. When a purlin type exists and purlins are
            // not between the rafters, every rafter is lowered by the purlin's vertical depth;
            // otherwise it is not lowered at all.
            if (purlin != null && _velmeBexDataModel.Purlins.IsBetRafters == false)
            {
                // The purlin depth "d" is measured square to the roof slope, so dividing by the
                // cosine of the pitch gives its vertical height. Example: d = 200 mm at a 10°
                // pitch gives 200 / 0.9848 ≈ 203.1 mm, which is taken off every rafter elevation.
                rafterPacking = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits((double)purlin.LookupParameter("d")?.AsDouble(), Autodesk.Revit.DB.UnitTypeId.Millimeters) / Math.Cos(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
            }
            else
            {
                // Purlins between the rafters, or no purlin type at all, add no vertical drop.
                rafterPacking = 0.0;
            }

            // All levels in the document, filtered by name below. Elevation values come back in
            // feet and are converted to millimetres wherever they are used.
            IEnumerable<Autodesk.Revit.DB.Level> levelcollector = new Autodesk.Revit.DB.FilteredElementCollector(_doc).OfClass(typeof(Autodesk.Revit.DB.Level)).Cast<Autodesk.Revit.DB.Level>();
            Autodesk.Revit.DB.Level FFL = levelcollector.Where(x => x.Name == "FFL").FirstOrDefault();
            // The match is case-insensitive on a substring, so any level with KNEE anywhere in its
            // name can match, and the first such level in collector order wins. The knee level is
            // also the host level passed for every rafter placed below.
            Autodesk.Revit.DB.Level knee = levelcollector.Where(x => x.Name.ToUpper().Contains("KNEE")).FirstOrDefault();
            // The apex elevation gives the ridge height in gable layouts and the high end in
            // skillion layouts, found with the same first-substring rule.
            Autodesk.Revit.DB.Level apex = levelcollector.Where(x => x.Name.ToUpper().Contains("APEX")).FirstOrDefault();

            // A gable layout places two rafters per frame meeting near the ridge. A skillion
            // places one rafter per frame running from the apex height down to the knee height.
            if (_velmeBexDataModel.ArchiticturalInfo.IsGable)
            {
                #region isGable==true
                // Main rafters go only on interior frames. With no main type found, the gable path
                // goes straight to the end series.
                if (symbol_MainRafter != null)
                {
                    // Base height constants for the middle
                    double mainBaseCenter = symbolMain_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180) + _velmeBexDataModel.Connections.RafterToRafterMemberSpacing / 2;
                    // The vertical drop across that horizontal gap. Worked with depth 300 mm, a
                    // 10° pitch and a member spacing of 20 mm: the base is 300 × 0.1736 + 10 ≈
                    // 62.1 mm, and the drop is 62.1 × 0.1763 ≈ 10.9 mm. Both rafters stop 62.1 mm
                    // short of the frame midpoint, 10.9 mm below the apex line less packing.
                    double diffBaseCenter = mainBaseCenter * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                    // The horizontal run taken by the rafter depth on the slope. It moves the back
                    // end of overhanging rafters inward, 300 × sin 10° ≈ 52.1 mm in the example.
                    double mainBaseCorner = symbolMain_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                    // Revit will not place instances of an inactive family type. Activating it and
                    // regenerating before the loop makes every placement in the loop use a ready
                    // symbol.
                    if (!symbol_MainRafter.IsActive)
                    {
                        symbol_MainRafter.Activate();
                        _doc.Regenerate();
                    }
                    // In a single-rafter layout, each interior frame gets one rafter on each side
                    // of the ridge, both on the frame's own X.
                    if (_velmeBexDataModel.MainPortal.IsSingleRafter)
                    {
                        // With overhang
                        if (_velmeBexDataModel.ArchiticturalInfo.OverhangToBack != 0
                        || _velmeBexDataModel.ArchiticturalInfo.OverhangToFront != 0
                        || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            // The loop skips index 0 and the last index because those frames get
                            // end rafters later. With fewer than three column entries, no main
                            // rafters are placed.
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                // Back rafter end with overhang. Example: Item1.Y = 0, column size
                                // Item3 = 200, corner 52.1 and back overhang 300 give 0 + 100 −
                                // 52.1 + 300 = 347.9.
                                double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - mainBaseCorner + _velmeBexDataModel.ArchiticturalInfo.OverhangToBack;
                                // Front end, offset from Item2.Y by half the column size and the
                                // front overhang, in the opposite sense to the back end.
                                double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - _velmeBexDataModel.ArchiticturalInfo.OverhangToFront;

                                // The height change from the knee comes from how far this end sits
                                // in Y from the first grid line's Item1.Y, times the slope. The
                                // signed distance lets overhangs on either side raise or lower the
                                // end. Example: a distance of −347.9 at 10° gives about −61.3.
                                double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                // Back eave height, equal to the knee plus the slope rise minus
                                // the purlin packing. Example: with a knee at 3000, a diffCol1 of
                                // 70.5 and packing of 203.1, the height is 2867.4.
                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                // Ridge-end height, shared by both rafters of the frame: apex
                                // minus packing minus the drop across the ridge gap.
                                double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffBaseCenter;
                                // The front eave uses the opposite sign from the back, so equal
                                // distances from the two grid lines give matching heights on both
                                // sides of the gable.
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                // The frame centre in plan is the average of the two column
                                // points, used as the ridge position; its Z is then replaced with
                                // the ridge-end height.
                                Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                // The front rafter starts mainBaseCenter on the back side of the
                                // midpoint. The back rafter ends mainBaseCenter on the other side,
                                // which leaves a gap of twice that value at the ridge.
                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y - mainBaseCenter, zmidElevation);
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, frontY, zElevation2);

                                // Points are kept in millimetres and passed through
                                // Helpers.ConvertToFeet only when building the line handed to
                                // placement. The copy in VerticalBeamLocation keeps the
                                // unconverted points.
                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y + mainBaseCenter, zmidElevation);

                                Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));

                                // Both rafters of the frame share one tuple: front line, back
                                // line, depth and width, all in millimetres. Entries are appended
                                // in frame order.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolMain_D, symbolMain_Width));
                                // Both members are hosted on the knee level with no cross-section
                                // rotation and Top justification.
                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                CreateFramingFamilyInstance(l2, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                            }
                        }

                        // Otherwise (no overhang), same logic but sign for Y changes
                        else
                        {
                            // Same interior-frame range, without overhang. The ends are set from
                            // the column faces and the clearance, and mainBaseCorner is not
                            // applied.
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                // Example without overhang: Item1.Y = 0, Item3 = 200 and a
                                // clearance of 10 give 0 − 100 − 10 = −110, taking the end past
                                // the column on that side.
                                double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                // Mirror of the back end, using Item2.Y plus the half size and the
                                // clearance, so the two ends are symmetric about the columns.
                                double frontY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance;

                                double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                // Heights use the same slope formulas as the overhang branch; only
                                // the Y positions that feed diffCol1 and diffCol2 differ.
                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffBaseCenter;
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y - mainBaseCenter, zmidElevation);
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, frontY, zElevation2);

                                // The line is converted before placement, as in the overhang
                                // branch. Line.CreateBound throws if start and end are closer than
                                // Revit's short-curve tolerance.
                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y + mainBaseCenter, zmidElevation);

                                Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));

                                // One tuple per frame again, holding the front and back lines with
                                // the main depth and width.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolMain_D, symbolMain_Width));
                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                CreateFramingFamilyInstance(l2, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                            }
                        }
                    }

                    // Main portal with double rafters
                    else
                    {
                        // A C-channel section is open on one side. Turning the second member of
                        // the pair by π radians and justifying it to the Bottom makes it face the
                        // first, which keeps 0 and Top.
                        double crossSectionRotation = isMainRafterCChannel ? Math.PI : 0;
                        // The justification chosen here is used only for the second (right-hand)
                        // pair of rafters in each double-rafter frame.
                        Autodesk.Revit.DB.Structure.ZJustification verJust = isMainRafterCChannel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;

                        // With overhang
                        if (_velmeBexDataModel.ArchiticturalInfo.OverhangToBack != 0
                            || _velmeBexDataModel.ArchiticturalInfo.OverhangToFront != 0
                            || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            // Double rafters with overhang: four members per interior frame, two
                            // on each side of the ridge.
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                // End positions and heights match the single-rafter overhang
                                // branch exactly. The double layout only moves members sideways in
                                // X.
                                double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - mainBaseCorner + _velmeBexDataModel.ArchiticturalInfo.OverhangToBack;
                                double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - _velmeBexDataModel.ArchiticturalInfo.OverhangToFront;

                                double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffBaseCenter;
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                // Offset in X by ± (symbolMain_Width / 2)
                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolMain_Width / 2, midPoint.Y - mainBaseCenter, zmidElevation);
                                // The left pair sits half a section width below the frame line in
                                // X. Example: a 90 mm "b" puts the two members 45 mm either side
                                // of the grid X.
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X - symbolMain_Width / 2, frontY, zElevation2);

                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X - symbolMain_Width / 2, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolMain_Width / 2, midPoint.Y + mainBaseCenter, zmidElevation);

                                Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));

                                // The left pair is recorded as one tuple. The right pair below
                                // adds a second tuple, so a double-rafter frame has two entries in
                                // VerticalBeamLocation.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolMain_D, symbolMain_Width));
                                // The left members always use rotation 0 and Top justification,
                                // whether or not the section is a C-channel.
                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                CreateFramingFamilyInstance(l2, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                // The right side copies the left-side geometry shifted by +width/2
                                // in X, with the same Y values and heights.
                                Autodesk.Revit.DB.XYZ start_3 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolMain_Width / 2, midPoint.Y - mainBaseCenter, zmidElevation);
                                Autodesk.Revit.DB.XYZ end_3 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X + symbolMain_Width / 2, frontY, zElevation2);

                                Autodesk.Revit.DB.Line l3 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_3), Helpers.ConvertToFeet(end_3));

                                Autodesk.Revit.DB.XYZ start_4 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X + symbolMain_Width / 2, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_4 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolMain_Width / 2, midPoint.Y + mainBaseCenter, zmidElevation);

                                Autodesk.Revit.DB.Line l4 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_4), Helpers.ConvertToFeet(end_4));

                                // The right-pair tuple is added after the left-pair tuple, keeping
                                // left-then-right order in each frame.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_3, end_3), Autodesk.Revit.DB.Line.CreateBound(start_4, end_4), symbolMain_D, symbolMain_Width));
                                // The right members take the C-channel rotation and justification,
                                // so a C section in this pair is turned to face the left member.
                                CreateFramingFamilyInstance(l3, symbol_MainRafter, knee, crossSectionRotation, verJust, 0, 0);
                                CreateFramingFamilyInstance(l4, symbol_MainRafter, knee, crossSectionRotation, verJust, 0, 0);
                            }
                        }

                        // Else without overhang
                        else
                        {
                            // Double rafters without overhang: the clearance-based ends from the
                            // single no-overhang branch, split into left and right pairs.
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                // The ends come from the column faces plus the clearance, the same
                                // as the single-rafter no-overhang case.
                                double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                double frontY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance;

                                double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffBaseCenter;
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                // Left side
                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolMain_Width / 2, midPoint.Y - mainBaseCenter, zmidElevation);
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X - symbolMain_Width / 2, frontY, zElevation2);

                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X - symbolMain_Width / 2, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolMain_Width / 2, midPoint.Y + mainBaseCenter, zmidElevation);

                                Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));

                                // The left pair's tuple and its placements at rotation 0 with Top
                                // justification.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolMain_D, symbolMain_Width));
                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                CreateFramingFamilyInstance(l2, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                // Right side
                                Autodesk.Revit.DB.XYZ start_3 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolMain_Width / 2, midPoint.Y - mainBaseCenter, zmidElevation);
                                Autodesk.Revit.DB.XYZ end_3 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X + symbolMain_Width / 2, frontY, zElevation2);

                                Autodesk.Revit.DB.Line l3 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_3), Helpers.ConvertToFeet(end_3));

                                Autodesk.Revit.DB.XYZ start_4 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X + symbolMain_Width / 2, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_4 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolMain_Width / 2, midPoint.Y + mainBaseCenter, zmidElevation);

                                Autodesk.Revit.DB.Line l4 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_4), Helpers.ConvertToFeet(end_4));

                                // The right pair gets its own tuple and the C-channel orientation.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_3, end_3), Autodesk.Revit.DB.Line.CreateBound(start_4, end_4), symbolMain_D, symbolMain_Width));
                                CreateFramingFamilyInstance(l3, symbol_MainRafter, knee, crossSectionRotation, verJust, 0, 0);
                                CreateFramingFamilyInstance(l4, symbol_MainRafter, knee, crossSectionRotation, verJust, 0, 0);
                            }
                        }
                    }
                }
                #region EndSeries
                // End rafters are placed in a separate pass, only on the first and last frames,
                // whether or not any main rafters were placed.
                if (symbol_EndRafter != null)
                {
                    // The end type needs its own activation, because being a different type from
                    // the main rafter it may still be inactive.
                    if (!symbol_EndRafter.IsActive)
                    {
                        symbol_EndRafter.Activate();
                        _doc.Regenerate();
                    }

                    // For single end rafters, this orientation applies only to the last frame's
                    // pair. For double end rafters, it applies to the right-hand pair on both end
                    // frames.
                    Autodesk.Revit.DB.Structure.ZJustification verJustSE = isEndRafterCChannel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
                    double crossSectionRotationSE = isEndRafterCChannel ? Math.PI : 0;

                    // Height base conditions
                    double SEBase = symbolEnd_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                    double SEBaseCenter = symbolEnd_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180) + _velmeBexDataModel.Connections.RafterToRafterMemberSpacing / 2;
                    // The ridge gap and its drop are sized with the end-rafter depth. Example: 250
                    // mm at 10° with a 20 mm spacing gives 250 × 0.1736 + 10 ≈ 53.4 and a drop of
                    // 53.4 × 0.1763 ≈ 9.4.
                    double diffSEBaseCenter = SEBaseCenter * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);

                    // Single end rafters: one pair per end frame, meeting at the ridge as in the
                    // main single layout.
                    if (_velmeBexDataModel.EndPortal.IsSingleRafter)
                    {
                        // With overhang
                        if (overhangToBack != 0
                            || overhangToFront != 0
                            || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            // The loop walks every index but only acts on the first and last. With
                            // a single column entry, that one frame gets an end pair once.
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    // The back end uses SEBase from the end-rafter depth in place
                                    // of the main mainBaseCorner. Otherwise the formula is the
                                    // same as the main overhang case.
                                    double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - SEBase + overhangToBack;
                                    double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - overhangToFront;

                                    double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                    // The ridge-end height uses diffSEBaseCenter, so end and main
                                    // rafters of different depths meet the apex line at different
                                    // heights.
                                    double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffSEBaseCenter;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                    Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                    midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y - SEBaseCenter, zmidElevation);
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, frontY, zElevation2);

                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                    Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y + SEBaseCenter, zmidElevation);

                                    Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                    // The last frame is appended and the first frame is inserted
                                    // at the front. With main rafters already in the list, the
                                    // result runs first end, interior frames, last end.
                                    if (i == VerticalColumnLocation.Count - 1)
                                    {
                                        VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                        // Only the last end frame takes the C-channel orientation,
                                        // so the two gable ends face opposite ways when the end
                                        // section is a C-channel.
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                        CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                    }
                                    else
                                    {
                                        // Inserting at index 0 moves every existing entry,
                                        // including all main-rafter tuples, up one position.
                                        VerticalBeamLocation.Insert(0, Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                        // The first end frame always uses rotation 0 and Top
                                        // justification.
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                        CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                    }
                                }
                            }
                        }

                        // Else: no overhang
                        else
                        {
                            // The no-overhang end branch: clearance-based Y ends, with the same
                            // ordering and orientation rules as the overhang branch above.
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    // End-frame ends from the column faces and clearance, with no
                                    // SEBase correction, as in the main no-overhang branches.
                                    double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                    double frontY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance;

                                    double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                    double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                    double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffSEBaseCenter;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                    Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                    midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y - SEBaseCenter, zmidElevation);
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, frontY, zElevation2);

                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                    Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y + SEBaseCenter, zmidElevation);

                                    Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                    // Same split as the overhang branch: the last frame is
                                    // appended with the C-channel orientation, and the first is
                                    // inserted at index 0 with the default orientation.
                                    if (i == VerticalColumnLocation.Count - 1)
                                    {
                                        VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                        CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                    }
                                    else
                                    {
                                        VerticalBeamLocation.Insert(0, Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                        CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                    }
                                }
                            }
                        }
                    }

                    // Double rafters
                    else
                    {
                        // With overhang
                        if (overhangToBack != 0
                            || overhangToFront != 0
                            || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            // Double end rafters with overhang: four members on each of the two
                            // end frames.
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    // Same end geometry as the single end overhang branch, using
                                    // SEBase for the back-end offset.
                                    double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - SEBase + overhangToBack;
                                    double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - overhangToFront;

                                    double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                    double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffSEBaseCenter;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                    Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                    midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                    // Left
                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolEnd_Width / 2, midPoint.Y - SEBaseCenter, zmidElevation);
                                    // The left end pair is offset by half the end-rafter width,
                                    // which can differ from the main width.
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X - symbolEnd_Width / 2, frontY, zElevation2);

                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                    Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X - symbolEnd_Width / 2, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolEnd_Width / 2, midPoint.Y + SEBaseCenter, zmidElevation);

                                    Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                    // Here both end frames are appended, the first one included.
                                    // The first end frame's tuples therefore follow the main
                                    // rafters instead of leading the list.
                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                    CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                    CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                    // Right
                                    Autodesk.Revit.DB.XYZ start_3 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolEnd_Width / 2, midPoint.Y - SEBaseCenter, zmidElevation);
                                    Autodesk.Revit.DB.XYZ end_3 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X + symbolEnd_Width / 2, frontY, zElevation2);

                                    Autodesk.Revit.DB.Line l3 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_3), Helpers.ConvertToFeet(end_3));

                                    Autodesk.Revit.DB.XYZ start_4 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X + symbolEnd_Width / 2, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_4 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolEnd_Width / 2, midPoint.Y + SEBaseCenter, zmidElevation);

                                    Autodesk.Revit.DB.Line l4 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_4), Helpers.ConvertToFeet(end_4));
                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_3, end_3), Autodesk.Revit.DB.Line.CreateBound(start_4, end_4), symbolEnd_D, symbolEnd_Width));
                                    // The right end pair takes the end section's C-channel
                                    // orientation on both end frames.
                                    CreateFramingFamilyInstance(l3, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                    CreateFramingFamilyInstance(l4, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                }
                            }
                        }

                        // Else: no overhang
                        else
                        {
                            // Double end rafters without overhang: left and right pairs built from
                            // the clearance-based ends.
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    // The clearance-based ends are the same as in the other
                                    // no-overhang branches, using the first and last column
                                    // entries only.
                                    double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                    double frontY = VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance;

                                    double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                    double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));

                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol1 - rafterPacking;
                                    double zmidElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - rafterPacking - diffSEBaseCenter;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                    Autodesk.Revit.DB.XYZ midPoint = (VerticalColumnLocation[i].Item1 + VerticalColumnLocation[i].Item2) / 2;
                                    midPoint = new Autodesk.Revit.DB.XYZ(midPoint.X, midPoint.Y, zmidElevation);

                                    // Left
                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolEnd_Width / 2, midPoint.Y - SEBaseCenter, zmidElevation);
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X - symbolEnd_Width / 2, frontY, zElevation2);

                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                    Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X - symbolEnd_Width / 2, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(midPoint.X - symbolEnd_Width / 2, midPoint.Y + SEBaseCenter, zmidElevation);

                                    Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                    // The left pair uses the default orientation and the right
                                    // pair below takes the C-channel one. Each pair adds its own
                                    // tuple.
                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                    CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                    CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                    // Right
                                    Autodesk.Revit.DB.XYZ start_3 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolEnd_Width / 2, midPoint.Y - SEBaseCenter, zmidElevation);
                                    Autodesk.Revit.DB.XYZ end_3 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X + symbolEnd_Width / 2, frontY, zElevation2);

                                    Autodesk.Revit.DB.Line l3 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_3), Helpers.ConvertToFeet(end_3));

                                    Autodesk.Revit.DB.XYZ start_4 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X + symbolEnd_Width / 2, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_4 = new Autodesk.Revit.DB.XYZ(midPoint.X + symbolEnd_Width / 2, midPoint.Y + SEBaseCenter, zmidElevation);

                                    Autodesk.Revit.DB.Line l4 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_4), Helpers.ConvertToFeet(end_4));
                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_3, end_3), Autodesk.Revit.DB.Line.CreateBound(start_4, end_4), symbolEnd_D, symbolEnd_Width));
                                    // Right-hand end members are placed with the end section's
                                    // rotation and justification.
                                    CreateFramingFamilyInstance(l3, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                    CreateFramingFamilyInstance(l4, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                }
                            }
                        }
                    }
                }
                #endregion
                #endregion
            }

            else
            {
                #region isGable==false // Skillion

                // In a skillion, each frame gets one sloping member that runs from the back at
                // apex height to the front at knee height, with no ridge gap.
                if (symbol_MainRafter != null)
                {
                    // The main type is activated before placement, as in the gable path.
                    if (!symbol_MainRafter.IsActive)
                    {
                        symbol_MainRafter.Activate();
                        _doc.Regenerate();
                    }

                    // A single skillion rafter makes one member per interior frame, with start and
                    // end on that frame's column X positions.
                    if (_velmeBexDataModel.MainPortal.IsSingleRafter)
                    {
                        if (overhangToBack != 0
                            || overhangToFront != 0
                            || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            // The horizontal run of the rafter depth on the slope, used to move
                            // the high (back) end. Example: 300 mm at 10° gives about 52.1 mm.
                            double base_ = symbolMain_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);

                            // Interior frames only; the end frames are handled by the end-rafter
                            // block further down.
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                // The back-end formula is the same as the gable overhang case, but
                                // here that end is the high end of the single slope.
                                double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - base_ + overhangToBack;
                                double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - overhangToFront;
                                double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                // The high end starts from the apex elevation and drops by the
                                // slope times its Y distance from the first grid line, minus
                                // packing. Example: apex 5000, diffCol1 61.3 and packing 203.1
                                // give 4735.6.
                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                // The low end starts from the knee elevation and uses the second
                                // grid point's Y as its reference.
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                // Start and end keep the X of their own column points, so the
                                // rafter lies along the frame in plan.
                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, frontY, zElevation2);
                                // A skillion frame has only one member, so the tuple holds the
                                // same line in both positions to keep the two-line layout used by
                                // the gable entries.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolMain_D, symbolMain_Width));
                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                // Hosted on the knee level with no rotation and Top justification,
                                // as with gable single rafters.
                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                            }
                        }

                        else
                        {
                            // Same base_ as the overhang branch, this time applied on the back
                            // side beyond the clearance.
                            double base_ = symbolMain_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                // The high end is past the column face by half the column size,
                                // the clearance and base_. Example: 0 − 100 − 10 − 52.1 = −162.1.
                                double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_;
                                // This value feeds only the height of the low end through
                                // diffCol2; the end point's Y itself is rebuilt from Item2 on the
                                // line that creates end_1.
                                double frontY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                // Taking the absolute value makes the height change independent of
                                // which side of the first grid line the point lies. Example: |(0 −
                                // (−162.1)) × 0.1763| ≈ 28.6.
                                double diffCol1 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double diffCol2 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - frontY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                // Here the low end is raised above the knee by diffCol2, where the
                                // overhang branch lowers it.
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol2 - rafterPacking;

                                // The start Y repeats the backY expression in full, so changing
                                // one without the other would move the start point and its height
                                // apart.
                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_, zElevation);
                                // The end Y sits past the Item2 column by half the column size and
                                // the clearance, in the same sense as the gable no-overhang front
                                // end.
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance, zElevation2);
                                // As in the other skillion branches, the single line is stored
                                // twice with the main depth and width.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolMain_D, symbolMain_Width));
                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        // In a double skillion, the second member of each frame takes the
                        // C-channel rotation and justification.
                        Autodesk.Revit.DB.Structure.ZJustification verJust = isMainRafterCChannel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
                        double crossSectionRotation = isMainRafterCChannel ? Math.PI : 0;

                        // base_ is shared by both double-skillion branches below.
                        double base_ = symbolMain_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                        if (overhangToBack != 0
                            || overhangToFront != 0
                            || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            // Double skillion with overhang: two parallel members per interior
                            // frame, half a width either side in X.
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - base_ + overhangToBack;
                                double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - overhangToFront;
                                double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                // The X positions come from VerticalGridLines at the same index i,
                                // not from the column tuple. The grid list therefore needs at
                                // least as many entries as VerticalColumnLocation minus one.
                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalGridLines[i].Item1.X - symbolMain_Width / 2, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalGridLines[i].Item2.X - symbolMain_Width / 2, frontY, zElevation2);

                                // Each member of the pair gets its own tuple, with its single line
                                // stored twice.
                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolMain_D, symbolMain_Width));
                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));
                                // The first member always uses rotation 0 and Top justification.
                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalGridLines[i].Item1.X + symbolMain_Width / 2, backY, zElevation);
                                Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(VerticalGridLines[i].Item2.X + symbolMain_Width / 2, frontY, zElevation2);

                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolMain_D, symbolMain_Width));
                                Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                // The second member takes the C-channel orientation so the two
                                // sections face each other.
                                CreateFramingFamilyInstance(l2, symbol_MainRafter, knee, crossSectionRotation, verJust, 0, 0);
                            }
                        }
                        else
                        {
                            // Double skillion without overhang: the clearance-based ends from the
                            // single no-overhang branch, split into two members.
                            for (int i = 1; i < VerticalColumnLocation.Count - 1; i++)
                            {
                                // Height inputs are the same as in the single no-overhang skillion
                                // branch, using absolute distances from the first grid line's
                                // Item1.Y.
                                double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_;
                                double frontY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                double diffCol1 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double diffCol2 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - frontY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol2 - rafterPacking;

                                // The left member uses the column tuple's X minus half the width,
                                // and its start Y repeats the backY expression.
                                Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X - symbolMain_Width / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_, zElevation);
                                Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X - symbolMain_Width / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance, zElevation2);

                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolMain_D, symbolMain_Width));
                                Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));
                                CreateFramingFamilyInstance(l, symbol_MainRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                // The right member copies the left one, shifted by plus half the
                                // width in X.
                                Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X + symbolMain_Width / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_, zElevation);
                                Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X + symbolMain_Width / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance, zElevation2);

                                VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolMain_D, symbolMain_Width));
                                Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                // The right member is placed with the C-channel rotation and
                                // justification.
                                CreateFramingFamilyInstance(l2, symbol_MainRafter, knee, crossSectionRotation, verJust, 0, 0);
                            }
                        }
                    }
                }

                // Skillion end rafters on the first and last frames, sized with the end type.
                if (symbol_EndRafter != null)
                {
                    if (!symbol_EndRafter.IsActive)
                    {
                        symbol_EndRafter.Activate();
                        _doc.Regenerate();
                    }

                    Autodesk.Revit.DB.Structure.ZJustification verJustSE = isEndRafterCChannel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
                    // For single end rafters, only the last frame uses this orientation. For
                    // double end rafters, the second member on both ends does.
                    double crossSectionRotationSE = isEndRafterCChannel ? Math.PI : 0;

                    // The depth run for end rafters, used in place of the main base_ for the
                    // high-end offset.
                    double base_ = symbolEnd_D * Math.Sin(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);

                    // Single end rafters: one sloping member on each end frame.
                    if (_velmeBexDataModel.EndPortal.IsSingleRafter)
                    {
                        if (overhangToBack != 0
                            || overhangToFront != 0
                            || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            // Every index is walked but only the first and last are acted on.
                            // Unlike the gable single end, both ends are appended here, so they
                            // follow the main entries.
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    // The same overhang end formula as the main skillion, using
                                    // the end-depth base_.
                                    double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - base_ + overhangToBack;
                                    double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - overhangToFront;
                                    double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, frontY, zElevation2);
                                    // The single line is stored twice with the end depth and
                                    // width.
                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolEnd_D, symbolEnd_Width));
                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                    // The last end frame takes the C-channel orientation and the
                                    // first uses the default one, so a C section faces opposite
                                    // ways at the two ends.
                                    if (i == VerticalColumnLocation.Count - 1)
                                    {
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                    }
                                    else
                                    {
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The no-overhang skillion ends use the clearance and the
                            // absolute-distance heights, as in the main skillion no-overhang
                            // branch.
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    // High end past the column face by half its size, the
                                    // clearance and the end base_.
                                    double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_;
                                    double frontY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                    double diffCol1 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double diffCol2 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - frontY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol2 - rafterPacking;

                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_, zElevation);
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance, zElevation2);
                                    // Both end frames are appended in index order, first then
                                    // last.
                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolEnd_D, symbolEnd_Width));
                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));

                                    if (i == VerticalColumnLocation.Count - 1)
                                    {
                                        // The last end frame gets the C-channel orientation,
                                        // matching the overhang branch.
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                    }
                                    else
                                    {
                                        CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);
                                    }
                                }
                            }
                        }
                    }

                    else
                    {
                        // Double end skillion with overhang: two members per end frame.
                        if (overhangToBack != 0
                            || overhangToFront != 0
                            || _velmeBexDataModel.Connections.IsRafterToKneeCorner == true)
                        {
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    double backY = VerticalColumnLocation[i].Item1.Y + VerticalColumnLocation[i].Item3 / 2 - base_ + overhangToBack;
                                    double frontY = VerticalColumnLocation[i].Item2.Y - VerticalColumnLocation[i].Item3 / 2 - overhangToFront;
                                    double diffCol1 = (VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double diffCol2 = (VerticalGridLines.FirstOrDefault().Item2.Y - frontY) * Math.Abs(Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol2 - rafterPacking;

                                    // The left member sits on the column's X minus half the end
                                    // width. Unlike the main double skillion, it uses the column
                                    // tuple and not VerticalGridLines.
                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X - symbolEnd_Width / 2, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X - symbolEnd_Width / 2, frontY, zElevation2);
                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolEnd_D, symbolEnd_Width));
                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));
                                    CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                    Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X + symbolEnd_Width / 2, backY, zElevation);
                                    Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X + symbolEnd_Width / 2, frontY, zElevation2);

                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                    Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                    // The second member on each end frame takes the end section's
                                    // C-channel orientation.
                                    CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                }
                            }
                        }

                        else
                        {
                            // Double end skillion without overhang, combining the clearance-based
                            // ends with the left and right offsets.
                            for (int i = 0; i < VerticalColumnLocation.Count; i++)
                            {
                                if (i == 0 || i == VerticalColumnLocation.Count - 1)
                                {
                                    double backY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_;
                                    double frontY = VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance;
                                    double diffCol1 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - backY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double diffCol2 = Math.Abs((VerticalGridLines.FirstOrDefault().Item1.Y - frontY) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180));
                                    double zElevation = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(apex.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) - diffCol1 - rafterPacking;
                                    double zElevation2 = Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(knee.Elevation, Autodesk.Revit.DB.UnitTypeId.Millimeters) + diffCol2 - rafterPacking;

                                    // The left member's start Y repeats the backY expression, as
                                    // in the other no-overhang skillion branches.
                                    Autodesk.Revit.DB.XYZ start_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X - symbolEnd_Width / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_, zElevation);
                                    Autodesk.Revit.DB.XYZ end_1 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X - symbolEnd_Width / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance, zElevation2);

                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), Autodesk.Revit.DB.Line.CreateBound(start_1, end_1), symbolEnd_D, symbolEnd_Width));
                                    Autodesk.Revit.DB.Line l = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_1), Helpers.ConvertToFeet(end_1));
                                    CreateFramingFamilyInstance(l, symbol_EndRafter, knee, 0, Autodesk.Revit.DB.Structure.ZJustification.Top, 0, 0);

                                    Autodesk.Revit.DB.XYZ start_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item1.X + symbolEnd_Width / 2, VerticalColumnLocation[i].Item1.Y - VerticalColumnLocation[i].Item3 / 2 - Tolerance - base_, zElevation);
                                    Autodesk.Revit.DB.XYZ end_2 = new Autodesk.Revit.DB.XYZ(VerticalColumnLocation[i].Item2.X + symbolEnd_Width / 2, VerticalColumnLocation[i].Item2.Y + VerticalColumnLocation[i].Item3 / 2 + Tolerance, zElevation2);

                                    VerticalBeamLocation.Add(Tuple.Create(Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), Autodesk.Revit.DB.Line.CreateBound(start_2, end_2), symbolEnd_D, symbolEnd_Width));
                                    Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateBound(Helpers.ConvertToFeet(start_2), Helpers.ConvertToFeet(end_2));
                                    // The right member on each end frame takes the C-channel
                                    // orientation, the last placement the method makes.
                                    CreateFramingFamilyInstance(l2, symbol_EndRafter, knee, crossSectionRotationSE, verJustSE, 0, 0);
                                }
                            }
                        }
                    }
                }

                #endregion
            }
        }
    }
}
