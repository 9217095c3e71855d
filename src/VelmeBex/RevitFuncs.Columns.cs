/*
 * Places the steel columns and their base plates for a portal-frame building in the Revit
 * document, using the grid-line pairs in VerticalGridLines and the family types named in the data
 * model. SetColumns works out each position in millimetres. It starts from grid coordinates and
 * adds half the section size, the wall packing, the girt depth when girts run over that wall, and
 * the vermin gap. Each point is then converted to feet for CreateColumn and CreateBasePlate.
 * Interior grid lines get main-portal columns and the first and last grid lines get end-portal
 * columns, with each frame's position recorded in VerticalColumnLocation. GetBasePlateFamilySymbol
 * picks or creates the plate type for a column depth, and GetColumnFaces collects a placed
 * column's solid faces.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        #region Creation
        /// <summary>
        /// Needs _Levels, VerticalGridLines and the named family types to be in place. Each portal
        /// block runs only when both its column and its rafter type are found, so a missing type
        /// skips that whole portal without an error.
        /// </summary>
        private void SetColumns()
        {
            // Packing and vermin gap are in millimetres, the same unit as the grid coordinates,
            // because they are added to them before Helpers.ConvertToFeet.
            var endPacking = _velmeBexDataModel.ArchiticturalInfo.EndWallPacking; 
            var sidePacking = _velmeBexDataModel.ArchiticturalInfo.SideWallPacking;
            var VerminGap = _velmeBexDataModel.ArchiticturalInfo.VerminGap;
            // Get Column FamilySymbol from the document.
            IEnumerable<FamilySymbol> columnTypes = new FilteredElementCollector(_doc)
            .OfClass(typeof(FamilySymbol)).WhereElementIsElementType().Cast<FamilySymbol>();

            // Types are matched on both family name and type name. FirstOrDefault yields null when
            // nothing matches, and the guards further down test for that.
            var MainColumn = columnTypes.Where(o => o.FamilyName == _velmeBexDataModel.MainPortal.ColumnFamily
             && o.Name == _velmeBexDataModel.MainPortal.ColumnType).FirstOrDefault();
            var EndColumn = columnTypes.Where(o => o.FamilyName == _velmeBexDataModel.EndPortal.ColumnFamily
            && o.Name == _velmeBexDataModel.EndPortal.ColumnType).FirstOrDefault();

            var MainRafter = columnTypes.Where(o => o.FamilyName == _velmeBexDataModel.MainPortal.RafterFamily
             && o.Name == _velmeBexDataModel.MainPortal.RafterType).FirstOrDefault();
            var EndRafter = columnTypes.Where(o => o.FamilyName == _velmeBexDataModel.EndPortal.RafterFamily
            && o.Name == _velmeBexDataModel.EndPortal.RafterType).FirstOrDefault();

            var Girt = columnTypes.Where(o => o.FamilyName == _velmeBexDataModel.Girts.GirtFamilyName
            && o.Name == _velmeBexDataModel.Girts.GirtFamilyType).FirstOrDefault();

            // With no girt type the depth is 0, so both girt offsets below become 0. Revit stores
            // lengths in feet, so the value is converted to millimetres before use.
            double? girtdepth = Girt == null ? 0 : Girt.LookupParameter("d")?.AsDouble();
            double mmIngirtdepth = UnitUtils.ConvertFromInternalUnits(girtdepth.Value, UnitTypeId.Millimeters);

            // Girts running over a wall push the columns on that wall further from the grid by the
            // girt depth. For example, a 200 mm deep girt with IsOverSide set adds 200 mm to every
            // side offset.
            double Plate2SideOffset = _velmeBexDataModel.Girts.IsOverSide ? mmIngirtdepth : 0;
            double Plate2EndOffset = _velmeBexDataModel.Girts.IsOverEnd ? mmIngirtdepth : 0;
            // The _Levels tuple is read as apex, knee, floor. Every column is based on the floor
            // level.
            Level ApexLevel = _Levels.Item1;
            Level KneeLevel = _Levels.Item2;
            Level flrLevel = _Levels.Item3;


            if (MainColumn != null && MainRafter != null)
            {
                // A rafter with no "d" parameter counts as 0 mm deep. The rafter depth is only
                // used to work out the column top offsets.
                var rtDepth = MainRafter?.LookupParameter("d")?.AsDouble();
                double mmInrtDepth = UnitUtils.ConvertFromInternalUnits(rtDepth ?? 0, UnitTypeId.Millimeters);

                // A family symbol must be active before instances of it can be placed. The
                // regenerate makes the activation take effect before parameters are read and
                // columns created.
                if (!MainColumn.IsActive)
                {
                    MainColumn.Activate();
                    _doc.Regenerate();
                }

                // Width comes from "b", or from "bf" when there is no "b", and depth comes from
                // "d", all in feet. The millimetre copies drive the layout, while the feet width
                // is passed to the base plates.
                var columnWidthInFeet = MainColumn.LookupParameter("b")?.AsDouble()
                ?? MainColumn.LookupParameter("bf")?.AsDouble();
                var columnDepthInFeet = MainColumn.LookupParameter("d")?.AsDouble();
                
                var sectionWidth = UnitUtils.ConvertFromInternalUnits(columnWidthInFeet.Value, UnitTypeId.Millimeters);
                double mmInColumnDepth = UnitUtils.ConvertFromInternalUnits(columnDepthInFeet.Value, UnitTypeId.Millimeters);
                

                // The plate type is chosen by column depth in millimetres. For double columns it
                // is further limited to type names containing "D".
                FamilySymbol basePlateFamilySymbl = GetBasePlateFamilySymbol(mmInColumnDepth, _velmeBexDataModel.Connections.BasePlateFamilyName, _velmeBexDataModel.MainPortal.IsSingleColumn);

                // Columns on the Item1 side of a grid line rise to the apex offset and those on
                // the Item2 side to the knee offset. For a gable both use the knee value.
                double KneeTopOffset = GetColumnTopOffset(mmInrtDepth, KneeLevel, mmInColumnDepth, false);
                double ApexTopOffset = GetColumnTopOffset(mmInrtDepth, ApexLevel, mmInColumnDepth, true);
                if (_velmeBexDataModel.ArchiticturalInfo.IsGable) ApexTopOffset = KneeTopOffset;


                // Index 0 and the last index are skipped because the end-portal block below
                // handles them. With fewer than three grid lines no main columns are placed.
                for (int i = 1; i < VerticalGridLines.Count - 1; i++)
                {
                    if (_velmeBexDataModel.MainPortal.IsSingleColumn)
                    {
                        // Each column is pulled off the grid end by half the depth plus packing
                        // and girt offset, less the vermin gap. For example, Item1.Y 0, depth 300,
                        // packing 20, girt 0 and gap 10 give Y = 0 - 150 - 20 - 0 + 10 = -160.
                        var s = new XYZ(VerticalGridLines[i].Item1.X,
                                            VerticalGridLines[i].Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap, 0);
                        var e = new XYZ(VerticalGridLines[i].Item2.X,
                                            VerticalGridLines[i].Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap, 0);
                        // Stores the start and end points in millimetres, followed by the depth
                        // and width.
                        VerticalColumnLocation.Add(Tuple.Create(s, e, mmInColumnDepth, sectionWidth));

                        // One column and one unrotated base plate sit at each end of the grid
                        // line.
                        CreateColumn(Helpers.ConvertToFeet(s), MainColumn, flrLevel, ApexTopOffset, false, false, 0);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s), columnWidthInFeet.Value, 0, true);

                        CreateColumn(Helpers.ConvertToFeet(e), MainColumn, flrLevel, KneeTopOffset, true, false, 0);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e), columnWidthInFeet.Value, 0, true);
                    }
                    else
                    {
                        // Double columns straddle the grid line in X, each offset by half the
                        // section width. For example, grid X 6000 with a 180 mm width gives 5910
                        // and 6090.
                        var s1 = new XYZ(VerticalGridLines[i].Item1.X -sectionWidth / 2 ,
                                            VerticalGridLines[i].Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap, 0);

                        var s2 = new XYZ(VerticalGridLines[i].Item1.X + sectionWidth / 2 ,
                                            VerticalGridLines[i].Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap, 0);

                        var e1 = new XYZ(VerticalGridLines[i].Item2.X - sectionWidth / 2 ,
                                            VerticalGridLines[i].Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap, 0);

                        var e2 = new XYZ(VerticalGridLines[i].Item2.X + sectionWidth / 2 ,
                                            VerticalGridLines[i].Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap, 0);

                        // The recorded point is each pair's midpoint, which falls back on the grid
                        // line's X.
                        VerticalColumnLocation.Add(Tuple.Create((s1 + s2) / 2, (e1 + e2) / 2, mmInColumnDepth, sectionWidth));

                        CreateColumn(Helpers.ConvertToFeet(s1), MainColumn, flrLevel, ApexTopOffset, false, false, 0);
                        // The second column of each pair is rotated by π so the two face opposite
                        // ways. The flip flags differ between the two ends of the grid line.
                        CreateColumn(Helpers.ConvertToFeet(s2), MainColumn, flrLevel, ApexTopOffset, true, true, Math.PI);

                        CreateColumn(Helpers.ConvertToFeet(e1), MainColumn, flrLevel, KneeTopOffset, true, false, 0);
                        CreateColumn(Helpers.ConvertToFeet(e2), MainColumn, flrLevel, KneeTopOffset, false, true, Math.PI);

                        // The plates are either one per column, rotated with it, or a single
                        // shared plate at the pair's midpoint that is given a width argument of 0.
                        if (_velmeBexDataModel.Connections.IsBasePlateConnectionPerEachFamily)
                        {
                            CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s1), columnWidthInFeet.Value, 0, true);
                            CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s2), columnWidthInFeet.Value, Math.PI, false);

                            CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e1), columnWidthInFeet.Value, 0, true);
                            CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e2), columnWidthInFeet.Value, Math.PI, false);
                        }
                        else
                        {
                            CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet((s1 + s2) / 2), 0, 0, true);
                            CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet((e1 + e2) / 2), 0, 0, true);
                        }
                    }
                }
            }

            // End portals use the first and last grid lines and shift the columns inward along X
            // as well as outward along Y.
            if (EndColumn != null && EndRafter != null)
            {
                var rtDepth = EndRafter?.LookupParameter("d")?.AsDouble();
                double mmInrtDepth = UnitUtils.ConvertFromInternalUnits(rtDepth ?? 0, UnitTypeId.Millimeters);

                if (!EndColumn.IsActive) 
                {
                    EndColumn.Activate();
                    _doc.Regenerate();
                }

                var columnWidthInFeet = EndColumn.LookupParameter("b")?.AsDouble()
                ?? EndColumn.LookupParameter("bf")?.AsDouble();
                var columnDepthInFeet = EndColumn.LookupParameter("d")?.AsDouble();

                double mmInColumnWidth = UnitUtils.ConvertFromInternalUnits(columnWidthInFeet.Value, UnitTypeId.Millimeters);
                double mmInColumnDepth = UnitUtils.ConvertFromInternalUnits(columnDepthInFeet.Value, UnitTypeId.Millimeters);

                FamilySymbol basePlateFamilySymbl = GetBasePlateFamilySymbol(mmInColumnDepth, _velmeBexDataModel.Connections.BasePlateFamilyName, _velmeBexDataModel.EndPortal.IsSingleColumn);
                
                double KneeTopOffset = GetColumnTopOffset(mmInrtDepth, KneeLevel, mmInColumnDepth, false);
                double ApexTopOffset = GetColumnTopOffset(mmInrtDepth, ApexLevel, mmInColumnDepth, true);
                if (_velmeBexDataModel.ArchiticturalInfo.IsGable) ApexTopOffset = KneeTopOffset;

                XYZ s1;
                XYZ e1;
                XYZ s2;
                XYZ e2;
                
                if (_velmeBexDataModel.EndPortal.IsSingleColumn)
                {
                    // For example, grid X 0, width 200, packing 30, girt 0 and gap 10 give X = 0 +
                    // 100 + 30 + 0 - 10 = 120.
                    s1 = new XYZ(VerticalGridLines[0].Item1.X + mmInColumnWidth / 2 + endPacking + Plate2EndOffset - VerminGap,
                                        VerticalGridLines[0].Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap
                                        , 0);
                    e1 = new XYZ(VerticalGridLines[0].Item2.X + mmInColumnWidth / 2 + endPacking + Plate2EndOffset - VerminGap,
                                        VerticalGridLines[0].Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap
                                        , 0);
                    // Insert(0) puts the first grid line's entry ahead of the interior ones. The
                    // Add below appends the last grid line's entry, so the list follows grid
                    // order.
                    VerticalColumnLocation.Insert(0, Tuple.Create(s1, e1, mmInColumnDepth, mmInColumnWidth));

                    CreateColumn(Helpers.ConvertToFeet(s1), EndColumn, flrLevel, ApexTopOffset, false, false, 0);
                    CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s1), columnWidthInFeet.Value, 0, true);

                    CreateColumn(Helpers.ConvertToFeet(e1), EndColumn, flrLevel, KneeTopOffset, true, false, 0);
                    CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e1), columnWidthInFeet.Value, 0, true);

                    // At the last grid line the inward shift is in negative X and the columns are
                    // rotated by π. Here e2 is the Item1-side point and s2 the Item2-side point,
                    // so the tuple still lists the Item1 side first.
                    e2 = new XYZ(VerticalGridLines.Last().Item1.X - mmInColumnWidth / 2 - endPacking - Plate2EndOffset + VerminGap,
                                        VerticalGridLines.Last().Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap
                                        , 0);
                    s2 = new XYZ(VerticalGridLines.Last().Item2.X - mmInColumnWidth / 2 - endPacking - Plate2EndOffset + VerminGap,
                                        VerticalGridLines.Last().Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap
                                        , 0);
                    VerticalColumnLocation.Add(Tuple.Create(e2, s2, mmInColumnDepth, mmInColumnWidth));

                    CreateColumn(Helpers.ConvertToFeet(e2), EndColumn, flrLevel, ApexTopOffset, true, true, Math.PI);
                    CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e2), columnWidthInFeet.Value, Math.PI, true);

                    CreateColumn(Helpers.ConvertToFeet(s2), EndColumn, flrLevel, KneeTopOffset, false, true, Math.PI);
                    CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s2), columnWidthInFeet.Value, Math.PI, true);
                }
                else
                {
                    s1 = new XYZ(VerticalGridLines[0].Item1.X + mmInColumnWidth / 2 + endPacking + Plate2EndOffset- VerminGap,
                                        VerticalGridLines[0].Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap
                                        , 0);

                    // The second column of an end pair sits one full width further inward rather
                    // than straddling the offset point. With the figures above, s1.X is 120 and
                    // e1.X is 320, giving a recorded midpoint of 220.
                    e1 = new XYZ(VerticalGridLines[0].Item1.X + mmInColumnWidth / 2 + endPacking + Plate2EndOffset - VerminGap + mmInColumnWidth,
                                        VerticalGridLines[0].Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap
                                        , 0);

                    var s3 = new XYZ(VerticalGridLines[0].Item2.X + mmInColumnWidth / 2 + endPacking + Plate2EndOffset - VerminGap,
                                        VerticalGridLines[0].Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap
                                        , 0);
                    var e3 = new XYZ(VerticalGridLines[0].Item2.X + mmInColumnWidth / 2 + endPacking + Plate2EndOffset - VerminGap + mmInColumnWidth,
                                        VerticalGridLines[0].Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap
                                        , 0);

                    // The first grid line's entry goes to the front of the list at the pair's
                    // midpoint.
                    VerticalColumnLocation.Insert(0,Tuple.Create((s1 + e1) / 2, (s3 + e3) / 2, mmInColumnDepth, mmInColumnWidth));

                    CreateColumn(Helpers.ConvertToFeet(s1), EndColumn, flrLevel, ApexTopOffset, false, false, 0);
                    CreateColumn(Helpers.ConvertToFeet(e1), EndColumn, flrLevel, ApexTopOffset, true, true, Math.PI);

                    CreateColumn(Helpers.ConvertToFeet(s3), EndColumn, flrLevel, KneeTopOffset, true, false, 0);
                    CreateColumn(Helpers.ConvertToFeet(e3), EndColumn, flrLevel, KneeTopOffset, false, true, Math.PI);

                    s2 = new XYZ(VerticalGridLines.Last().Item1.X - mmInColumnWidth / 2 - endPacking - Plate2EndOffset + VerminGap,
                                        VerticalGridLines.Last().Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap
                                        , 0);
                    // This mirrors the first grid line, with the second column one width further
                    // in along negative X.
                    e2 = new XYZ(VerticalGridLines.Last().Item1.X - mmInColumnWidth / 2 - endPacking - Plate2EndOffset - mmInColumnWidth + VerminGap,
                                        VerticalGridLines.Last().Item1.Y - mmInColumnDepth / 2 - sidePacking - Plate2SideOffset + VerminGap
                                        , 0);
                    var e4 = new XYZ(VerticalGridLines.Last().Item2.X - mmInColumnWidth / 2 - endPacking - Plate2EndOffset + VerminGap,
                                        VerticalGridLines.Last().Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap
                                        , 0);
                    var s4 = new XYZ(VerticalGridLines.Last().Item2.X - mmInColumnWidth / 2 - endPacking - Plate2EndOffset - mmInColumnWidth + VerminGap,
                                        VerticalGridLines.Last().Item2.Y + mmInColumnDepth / 2 + sidePacking + Plate2SideOffset - VerminGap
                                        , 0);

                    VerticalColumnLocation.Add(Tuple.Create((s2 + e2) / 2, (s4 + e4) / 2, mmInColumnDepth, mmInColumnWidth));

                    // At this end the rotations are swapped relative to the first grid line: the
                    // outer columns s2 and e4 are rotated and the inner ones are not.
                    CreateColumn(Helpers.ConvertToFeet(s2), EndColumn, flrLevel, ApexTopOffset, true, true, Math.PI);
                    CreateColumn(Helpers.ConvertToFeet(e2), EndColumn, flrLevel, ApexTopOffset, false, false, 0);
                    CreateColumn(Helpers.ConvertToFeet(e4), EndColumn, flrLevel, KneeTopOffset, false, true, Math.PI);
                    CreateColumn(Helpers.ConvertToFeet(s4), EndColumn, flrLevel, KneeTopOffset, true, false, 0);

                    // The plates follow the same choice as for the main portal: one per column
                    // with its rotation, or one shared plate at each pair's midpoint.
                    if (_velmeBexDataModel.Connections.IsBasePlateConnectionPerEachFamily)
                    {
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s1), columnWidthInFeet.Value, 0, true);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e1), columnWidthInFeet.Value, Math.PI, false);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s3), columnWidthInFeet.Value, 0, true);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e3), columnWidthInFeet.Value, Math.PI, false);

                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s2), columnWidthInFeet.Value, Math.PI, true);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e2), columnWidthInFeet.Value, 0, false);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(e4), columnWidthInFeet.Value, Math.PI, true);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet(s4), columnWidthInFeet.Value, 0, false);
                    }
                    else
                    {
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet((s1 + e1) / 2), 0, 0, true);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet((s3 + e3) / 2), 0, 0, true);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet((s2 + e2) / 2), 0, 0, true);
                        CreateBasePlate(basePlateFamilySymbl, Helpers.ConvertToFeet((s4 + e4) / 2), 0, 0, true);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the plate type for a column depth given in millimetres, or null when the family
        /// has no usable type.
        /// </summary>
        private FamilySymbol GetBasePlateFamilySymbol(double ColumnDepthInMM,string baseFamilyName, bool isSingleColumn)
        {
            // The feet value is taken from the unrounded depth and used for the Width and BP
            // Offset parameters. Rounding to three decimals only affects matching by type name.
            double ColumnDepthInFeet = UnitUtils.ConvertToInternalUnits(ColumnDepthInMM, UnitTypeId.Millimeters);
            ColumnDepthInMM = Math.Round(ColumnDepthInMM, 3);
            // Matches the depth as a whole number inside the type name. For depth 300, "BP 300"
            // matches, but "BP 1300", "BP 300.5" and "BP 3001" do not.
            bool IsOfDepth(FamilySymbol o) => Regex.IsMatch(o.Name, $@"(?<![\d.]){Regex.Escape(ColumnDepthInMM.ToString())}(?!\.?\d)");
            var isUsingColumnNestedConnections = _velmeBexDataModel.Connections.IsUsingColumnNestedConnections;
            IEnumerable<FamilySymbol> columnTypes = new FilteredElementCollector(_doc).OfClass(typeof(FamilySymbol))
            .WhereElementIsElementType().Cast<FamilySymbol>();

            bool isBaseCleat = false;
            // The "Base Cleat" family is handled apart: a type is looked up, or created, for each
            // column depth.
            if(baseFamilyName == "Base Cleat")
            {
                isBaseCleat = true;
            }
            FamilySymbol Plate = null;

            if (isBaseCleat)
            {
                Plate = columnTypes.Where(o => o.FamilyName == baseFamilyName
                && IsOfDepth(o))?.FirstOrDefault();
                // When no type has the depth and nested connections are off, the first type of the
                // family is duplicated. Its name is passed through GetUnRepeatedName, and Width
                // and BP Offset are sized to the column. Later calls for the same depth find this
                // type, since "000_Base Cleat 300" matches IsOfDepth for 300.
                if (Plate == null && !isUsingColumnNestedConnections)
                {
                    Plate = columnTypes.Where(o => o.FamilyName == baseFamilyName)
                        .FirstOrDefault()?.Duplicate(GetUnRepeatedName($"000_Base Cleat {ColumnDepthInMM}")) as FamilySymbol;
                    Plate?.LookupParameter("Width")?.Set(ColumnDepthInFeet);
                    Plate?.LookupParameter("BP Offset")?.Set(ColumnDepthInFeet / 2);
                }
                else
                {
                    // Any matched cleat has its BP Offset reset to half the column depth. If
                    // nothing matched, Plate stays null.
                    Plate?.LookupParameter("BP Offset")?.Set(ColumnDepthInFeet / 2);
                }
            }
            else
            {
                // For other families, double-column plates must have a capital "D" in the type
                // name. Single-column plates accept any type of the family.
                Plate = columnTypes.Where(o => o.FamilyName == baseFamilyName
                                        && IsOfDepth(o) &&
                                         (isSingleColumn ? true : o.Name.Contains("D")))?
                                        .FirstOrDefault();
                // When no type matches the depth and nested connections are off, the first type of
                // the family is used, ignoring depth but keeping the "D" rule.
                if (Plate == null && !isUsingColumnNestedConnections)
                {
                    Plate = columnTypes.Where(o => o.FamilyName == baseFamilyName &&
                     (isSingleColumn ? true : o.Name.Contains("D")))
                        .FirstOrDefault();
                }
            }

            if (Plate == null) return null;
            // Activated here so plates can be placed, but no regenerate follows in this method.
            if (!Plate.IsActive) Plate.Activate();

            return Plate;
        }
        private void CreateKneePlate(Level ApexLevel, Level KneeLevel, Face ColumnFace, XYZ pointOnColumnFace, bool IsStart, FamilySymbol familySymbol, double RotationAngle,bool flipHand = false, bool flipFace = false)
        {
            var isUsingColumnNestedConnections = _velmeBexDataModel.Connections.IsUsingColumnNestedConnections;
        }
        /// <summary>
        /// Returns the faces of every solid in the column's geometry, sorted largest first.
        /// </summary>
        private List<Face> GetColumnFaces(FamilyInstance Column)
        {
            List<Face> Faces = new List<Face>();
            // ComputeReferences makes each returned Face carry a Reference that other Revit API
            // calls can use.
            Options geomOptions = new Options { ComputeReferences = true };
            foreach (var geometryObject in Column.get_Geometry(geomOptions))
            {
                // For a geometry instance its SymbolGeometry is walked, which is in the family's
                // own coordinates rather than transformed to the placed column. Any other object
                // is treated as a one-item sequence.
                foreach (var SymbolGeometry in geometryObject is GeometryInstance instance ? instance.SymbolGeometry : new[] { geometryObject }.AsEnumerable())
                {
                    Solid solid = SymbolGeometry as Solid;
                    // Non-solid objects and solids without faces add nothing.
                    if (solid != null && solid.Faces.Size > 0)
                    {
                        var iterator = solid.Faces.ForwardIterator();
                        iterator.Reset();
                        while (iterator.MoveNext())
                        {
                            Face face = iterator.Current as Face;
                            Faces.Add(face);
                        }
                    }
                }
            }
            // Faces are sorted by area in descending order, so the biggest face is at index 0.
            return Faces.OrderByDescending(x => x.Area).ToList();
        }
        #endregion
    }

}
