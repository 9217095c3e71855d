/*
 * Builds the roof side of the structural model in the Revit document. It creates rafters through a
 * creator object, derives column top elevations from roof pitch and packings, and places columns
 * and framing beams with fixed parameter settings. It also computes roof and skylight footprint
 * outlines from the grid spacings, offsets, overhangs and the cladding wall width, and hosts
 * gutters on roof edges. GetRoofVertixList also sets the RoofOffset field. PopulateRoofEdgeList
 * must run on the created footprint roofs before CreateGutters, because CreateGutters only reads
 * the RoofsEgdeList that it fills.
 */
#region Namespaces
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
#endregion
namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        #region Creating Rafters
        /// <summary>
        /// Passes the document, data model, column locations, vertical grid lines and levels to
        /// RvtRafterCreator. CreateRafters then fills VerticalBeamLocation through its out
        /// parameter, so code that reads that field has to run after this.
        /// </summary>
        private void SetRafters()
        {
            RvtRafterCreator rvtRafterCreator = new RvtRafterCreator(
                _doc,
                _velmeBexDataModel,
                VerticalColumnLocation, VerticalGridLines, _Levels);


            rvtRafterCreator.CreateRafters(out VerticalBeamLocation);

        }
        #endregion

        #region Rafter and columns related helper functions
        /// <summary>
        /// Returns an elevation in internal units. It starts from the level elevation, lowers it by
        /// the rafter's vertical projection and raises it by the rise over the first packing.
        /// Rafter depth, column depth and all packings are in millimetres. When rafters connect at
        /// the knee corner, the result drops further by the rafter packing. Mono-side columns use
        /// their own formula instead.
        /// </summary>
        private double GetColumnTopOffset(double Rafter_mmDepth, Level level, double ColumnDepth, bool IsAtMonoSide = false)
        {
            // Constants
            double rafterPacking = _velmeBexDataModel.ArchiticturalInfo.RafterPacking; // Rafter packing in mm
            double roofPitch = _velmeBexDataModel.ArchiticturalInfo.RoofPitch; // Roof pitch in degrees
            double sideWallPacking = _velmeBexDataModel.ArchiticturalInfo.SideWallPacking; // Side wall packing in mm
            double verminGap = _velmeBexDataModel.ArchiticturalInfo.VerminGap; // Vermin gap in mm
            // The first packing is the side wall packing minus the vermin gap. For example, 100 -
            // 20 = 80 mm; at a 10° pitch, tan ≈ 0.1763, giving heightDueToPacking ≈ 14.1 mm.
            double rafterFirstPacking = sideWallPacking - verminGap;
            double rafterToColumnConnectionDetailSpacing = _velmeBexDataModel.Connections.ColumnToRafterMemberSpacing;
            // Rise height due to packing
            double heightDueToPacking = Math.Abs(rafterFirstPacking * Math.Tan(roofPitch * Math.PI / 180));

            // Vertical height projection of rafter depth
            double heightProjectionDueToRafter = Rafter_mmDepth / Math.Cos(roofPitch * Math.PI / 180) + rafterToColumnConnectionDetailSpacing;

            // By default the rafter projection is depth / cos(pitch) plus the connection spacing.
            // A non-mono column with no front overhang uses depth * cos(pitch) instead.
            if (IsAtMonoSide == false)
            {
                if (_velmeBexDataModel.ArchiticturalInfo.OverhangToFront == 0)
                {
                    heightProjectionDueToRafter = Rafter_mmDepth * Math.Cos(roofPitch * Math.PI / 180) + rafterToColumnConnectionDetailSpacing;
                }
            }
            // No rafter projection unless the rafter connects at the knee corner
            if (!_velmeBexDataModel.Connections.IsRafterToKneeCorner)
            {
                // Without a knee-corner connection only the packing rise remains, so heightDiff is
                // negative and the column top ends above the level. With the example above, the
                // top is level elevation + 14.1 mm.
                heightProjectionDueToRafter = 0;
            }

            // Final column top offset
            double heightDiff = heightProjectionDueToRafter - heightDueToPacking;
            double columnTopOffset = level.Elevation - UnitUtils.ConvertToInternalUnits(heightDiff, UnitTypeId.Millimeters);
            if (_velmeBexDataModel.Connections.IsRafterToKneeCorner)
            {
                columnTopOffset = columnTopOffset - UnitUtils.ConvertToInternalUnits(rafterPacking, UnitTypeId.Millimeters);
            }

            // For mono-side columns the value computed above is replaced outright. The packing run
            // here includes the column depth: 80 + 200 = 280 mm at 10° gives ≈ 49.4 mm. In this
            // branch that amount is subtracted from the level elevation.
            if (IsAtMonoSide)
            {
                if(!_velmeBexDataModel.Connections.IsRafterToKneeCorner)
                {
                    double additionalHeightDueToPacking = Math.Abs((rafterFirstPacking + ColumnDepth) * Math.Tan(roofPitch * Math.PI / 180));
                    columnTopOffset = level.Elevation - UnitUtils.ConvertToInternalUnits(additionalHeightDueToPacking, UnitTypeId.Millimeters);
                }
                else
                {
                    double additionalHeightDueToPacking = Math.Abs((rafterFirstPacking + ColumnDepth) * Math.Tan(roofPitch * Math.PI / 180));
                    additionalHeightDueToPacking += heightProjectionDueToRafter;
                    // For a knee-corner mono-side column, the packing rise, the rafter projection
                    // and the rafter packing are all summed and subtracted from the level
                    // elevation.
                    columnTopOffset = level.Elevation - UnitUtils.ConvertToInternalUnits(additionalHeightDueToPacking + rafterPacking, UnitTypeId.Millimeters);
                }
            }


            return columnTopOffset;



        }
        /// <summary>
        /// Places a structural column at location on level and sets its top level to that same
        /// level, so the height is governed by the top offset, which is given in internal units.
        /// The null-conditional set skips the offset when the family lacks that parameter. When
        /// nested connections are off, the "Connection Top" and "Connection Bottom" parameters are
        /// zeroed if the family has them. Flip calls the rotate extension; Rotate turns the column
        /// by angle about the Z axis through location.
        /// </summary>
        FamilyInstance CreateColumn(XYZ location, FamilySymbol familySymbol, Level level, double TOP_LEVEL_OFFSET_PARAM, bool Flip, bool Rotate = false, double angle = 0)
        {
            var column =_doc.Create.NewFamilyInstance(location, familySymbol, level, StructuralType.Column);
            column.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM)?.Set(TOP_LEVEL_OFFSET_PARAM);
            column.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM).Set(level.Id);
            if (!this._velmeBexDataModel.Connections.IsUsingColumnNestedConnections)
            {
                column.LookupParameter("Connection Top")?.Set(0);
                column.LookupParameter("Connection Bottom")?.Set(0);
            }
            if (Flip)
            {
                column.rotate();
            }
            if (Rotate)
            {
                Helpers.RotateElement(_doc, column, location, angle, RotateAround.Z_Axis);
            }
            return column;



        }
        /// <summary>
        /// Creates a beam along Curve hosted on ZeroLevel and sets cut-back enabled to 2, the Z
        /// justification, a bend direction angle of 0 and, if present, the "Cross-Section Rotation"
        /// parameter. Extensions are in internal units and default to zero.
        /// </summary>
        void CreateFramingFamilyInstance(Line Curve, FamilySymbol FramingFamilySymbol, Level ZeroLevel, double CrossSectionRotation, ZJustification Z_JUSTIFICATION = 0, double START_EXTENSION = 0, double END_EXTENSION = 0)
        {
            Autodesk.Revit.DB.FamilyInstance beam = this._doc.Create.NewFamilyInstance(Curve, FramingFamilySymbol, ZeroLevel, StructuralType.Beam);
            beam.get_Parameter(BuiltInParameter.STRUCTURAL_FRAMING_CUT_BACK_ENABLED).Set(2);
            beam.get_Parameter(BuiltInParameter.Z_JUSTIFICATION).Set((int)Z_JUSTIFICATION);
            beam.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE).Set(0);
            beam.LookupParameter("Cross-Section Rotation")?.Set(CrossSectionRotation);
            // Joins are disallowed at end 0 (start) and end 1 (end) before the extensions are set,
            // so the ends stay where the curve and extension values put them instead of being
            // joined by Revit.
            Autodesk.Revit.DB.Structure.StructuralFramingUtils.DisallowJoinAtEnd(beam, 0);
            Autodesk.Revit.DB.Structure.StructuralFramingUtils.DisallowJoinAtEnd(beam, 1);
            beam.get_Parameter(BuiltInParameter.START_EXTENSION).Set(START_EXTENSION);
            beam.get_Parameter(BuiltInParameter.END_EXTENSION).Set(END_EXTENSION);
        }
        #endregion

        #region SkyLight
        /// <summary>
        /// Maps a 1-based count to a capital letter by walking 'A' to 'Z': 1 gives "A" and 3 gives
        /// "C". Zero, negative values and anything above 26 return null.
        /// </summary>
        string GetFirstLetterAfter(int Number)
        {
            int count = 0;
            for (char c = 'A'; c <= 'Z'; c++)
            {
                count += 1;
                if (count == Number)
                {
                    return c.ToString();
                }
            }
            return null;
        }
        /// <summary>
        /// For each X grid flagged AddSkyLight, builds an 800 mm wide strip centred in that bay and
        /// spanning the roof in Y. In a gable roof the strip is split at mid-width into two
        /// outlines, matching the two halves from GetRoofVertixList; a mono roof gives one outline.
        /// Each outline lists four corners in order around the rectangle, and every point passes
        /// through Helpers.ConvertToFeet.
        /// </summary>
        private List<List<XYZ>> GetRoofSkyLightVertixList()
        {
            List<List<XYZ>> SkyLightRoofsVertixList = new List<List<XYZ>>();
            double OffsetX = _velmeBexDataModel.ArchiticturalInfo.OffsetX;
            double OffsetY = _velmeBexDataModel.ArchiticturalInfo.OffsetY;

            List<CB_Grid> XGrids = _velmeBexDataModel.XGrids.OrderBy(x => x.Id).ToList();// B, A
            List<CB_Grid> YGrids = _velmeBexDataModel.YGrids.OrderBy(x => x.Id).ToList();// 1,2

            double TotalLength = XGrids.Select(x => x.Spacing).Sum();
            double TotalWidth = YGrids.Select(x => x.Spacing).Sum();
            // we need to check for every X-grid that Add-SkyLight is true or not
            // we assume width of roof beam to be 50 mm
            string WallType = _velmeBexDataModel.ArchiticturalInfo.WallCladdingType;
            FilteredElementCollector WallCollector = new FilteredElementCollector(_doc);
            WallCollector.OfClass(typeof(Autodesk.Revit.DB.WallType));
            // A wall type whose name equals WallCladdingType must exist, because its width is read
            // directly from the lookup. That width in mm plus the vermin gap gives TotalOffset,
            // the distance the roof edges extend beyond the grid extent.
            double WallTypeWidth = UnitUtils.ConvertFromInternalUnits((WallCollector.Where(x => x.Name == WallType).FirstOrDefault() as Autodesk.Revit.DB.WallType).Width, UnitTypeId.Millimeters);
            double VerminGap = _velmeBexDataModel.ArchiticturalInfo.VerminGap;
            double OverhangToBack = _velmeBexDataModel.ArchiticturalInfo.OverhangToBack;
            double OverhangToFront = _velmeBexDataModel.ArchiticturalInfo.OverhangToFront;
            double TotalOffset = WallTypeWidth + VerminGap;

            double CurrentX = 0;
            var skylightWidth = 800d;
            // Iterates XGrids in stored order rather than the sorted list, and CurrentX
            // accumulates each bay's spacing whether or not it gets a skylight.
            foreach (var XGrid in this._velmeBexDataModel.XGrids)
            {
                if (XGrid.AddSkyLight)
                {
                    // Centres the strip in the bay. For a 6000 mm bay starting at CurrentX 0,
                    // (6000 - 800) / 2 = 2600, so the strip runs from 2600 to 3400 mm before
                    // OffsetX is added, and the next bay starts at 6000.
                    var SkyLightLocationX = CurrentX + ((XGrid.Spacing - skylightWidth) / 2);

                    if (_velmeBexDataModel.ArchiticturalInfo.IsGable)
                    {
                        List<XYZ> SkylightVertix1 = new List<XYZ>();
                        {
                            SkylightVertix1.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX + skylightWidth, TotalWidth / 2 + OffsetY, 0)));
                            SkylightVertix1.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX + skylightWidth, OffsetY - TotalOffset - 50 - OverhangToFront, 0)));
                            SkylightVertix1.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX, OffsetY - TotalOffset - 50 - OverhangToFront, 0)));
                            SkylightVertix1.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX, TotalWidth / 2 + OffsetY, 0)));
                        }
                        SkyLightRoofsVertixList.Add(SkylightVertix1);
                        List<XYZ> SkylightVertix2 = new List<XYZ>();
                        {
                            SkylightVertix2.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX, TotalWidth / 2 + OffsetY, 0)));
                            SkylightVertix2.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX, TotalOffset + TotalWidth + OffsetY + 50 + OverhangToBack, 0)));
                            SkylightVertix2.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX + skylightWidth, TotalOffset + TotalWidth + OffsetY + 50 + OverhangToBack, 0)));
                            SkylightVertix2.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX + skylightWidth, TotalWidth / 2 + OffsetY, 0)));
                        }
                        SkyLightRoofsVertixList.Add(SkylightVertix2);
                    }
                    else
                    {
                        List<XYZ> SkylightVertix = new List<XYZ>();
                        {
                            // As in the mono roof outline, the back edge here has no 50 mm term,
                            // while the front edge keeps it.
                            SkylightVertix.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX + skylightWidth, TotalOffset + TotalWidth + OffsetY + OverhangToBack, 0)));
                            SkylightVertix.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX + skylightWidth, OffsetY - 50 - TotalOffset - OverhangToFront, 0)));
                            SkylightVertix.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX, OffsetY - TotalOffset - 50 - OverhangToFront, 0)));
                            SkylightVertix.Add(Helpers.ConvertToFeet(new XYZ(SkyLightLocationX + OffsetX, TotalOffset + TotalWidth + OffsetY + OverhangToBack, 0)));
                        }
                        SkyLightRoofsVertixList.Add(SkylightVertix);
                    }

                }
                CurrentX += XGrid.Spacing;
            }
            return SkyLightRoofsVertixList;
        }
        #endregion
        /// <summary>
        /// Builds the roof footprint outline from the grid extent. X runs from OffsetX -
        /// TotalOffset to OffsetX + TotalLength + TotalOffset. A gable roof gives two rectangles
        /// meeting at Y = TotalWidth / 2 + OffsetY, and a mono roof gives one rectangle. Front and
        /// back also extend by their overhangs, and each outline is four corners in order.
        /// </summary>
        private List<List<XYZ>> GetRoofVertixList()
        {
            List<List<XYZ>> NewRoofVertixList = new List<List<XYZ>>();
            double OffsetX = _velmeBexDataModel.ArchiticturalInfo.OffsetX;
            double OffsetY = _velmeBexDataModel.ArchiticturalInfo.OffsetY;

            List<CB_Grid> XGrids = _velmeBexDataModel.XGrids.OrderBy(x => x.Id).ToList();// B, A
            List<CB_Grid> YGrids = _velmeBexDataModel.YGrids.OrderBy(x => x.Id).ToList();// 1,2

            double TotalLength = XGrids.Select(x => x.Spacing).Sum();
            double TotalWidth = YGrids.Select(x => x.Spacing).Sum();
            string WallType = _velmeBexDataModel.ArchiticturalInfo.WallCladdingType;
            FilteredElementCollector WallCollector = new FilteredElementCollector(_doc);
            WallCollector.OfClass(typeof(Autodesk.Revit.DB.WallType));
            double WallTypeWidth = UnitUtils.ConvertFromInternalUnits((WallCollector.Where(x => x.Name == WallType).FirstOrDefault() as Autodesk.Revit.DB.WallType).Width, UnitTypeId.Millimeters);
            double VerminGap = _velmeBexDataModel.ArchiticturalInfo.VerminGap;
            double OverhangToBack = _velmeBexDataModel.ArchiticturalInfo.OverhangToBack;
            double OverhangToFront = _velmeBexDataModel.ArchiticturalInfo.OverhangToFront;
            double TotalOffset = WallTypeWidth + VerminGap;

            if (_velmeBexDataModel.ArchiticturalInfo.IsGable)
            {
                // The gable branch sets the shared RoofOffset field to zero.
                RoofOffset = 0;
                List<XYZ> RoofVertix1 = new List<XYZ>();
                {
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(TotalOffset + TotalLength + OffsetX, TotalWidth / 2 + OffsetY, 0)));
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(TotalOffset + TotalLength + OffsetX, OffsetY - TotalOffset - 50 - OverhangToFront, 0)));
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - TotalOffset, OffsetY - TotalOffset - 50 - OverhangToFront, 0)));
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - TotalOffset, TotalWidth / 2 + OffsetY, 0)));
                }
                NewRoofVertixList.Add(RoofVertix1);
                List<XYZ> RoofVertix2 = new List<XYZ>();
                {
                    RoofVertix2.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - TotalOffset, TotalWidth / 2 + OffsetY, 0)));
                    RoofVertix2.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - TotalOffset, TotalOffset + TotalWidth + OffsetY + 50 + OverhangToBack, 0)));
                    RoofVertix2.Add(Helpers.ConvertToFeet(new XYZ(TotalOffset + TotalLength + OffsetX, TotalOffset + TotalWidth + OffsetY + 50 + OverhangToBack, 0)));
                    RoofVertix2.Add(Helpers.ConvertToFeet(new XYZ(TotalOffset + TotalLength + OffsetX, TotalWidth / 2 + OffsetY, 0)));
                }
                NewRoofVertixList.Add(RoofVertix2);
            }
            else
            {
                // In a mono roof, RoofOffset is the rise over TotalOffset plus the back overhang
                // at the roof pitch, converted from mm to internal units. For example, (120 + 300)
                // × tan 10° ≈ 74 mm.
                RoofOffset = (TotalOffset + OverhangToBack) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                RoofOffset = UnitUtils.ConvertToInternalUnits(RoofOffset, UnitTypeId.Millimeters);
                List<XYZ> RoofVertix1 = new List<XYZ>();
                {
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(TotalOffset + TotalLength + OffsetX, TotalOffset + TotalWidth + OffsetY + OverhangToBack, 0)));
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(TotalOffset + TotalLength + OffsetX, OffsetY - 50 - TotalOffset - OverhangToFront, 0)));
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - TotalOffset, OffsetY - TotalOffset - 50 - OverhangToFront, 0)));
                    RoofVertix1.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - TotalOffset, TotalOffset + TotalWidth + OffsetY + OverhangToBack, 0)));
                }
                NewRoofVertixList.Add(RoofVertix1);
            }
            return NewRoofVertixList;
        }
        /// <summary>
        /// For each roof, in input order, gathers every edge of the roof's non-empty solids into
        /// one list, and the straight ones as Line objects into another. RoofsEgdeList is replaced
        /// with the new per-roof edge lists, while the line lists are appended to RoofsLineList
        /// without clearing it.
        /// </summary>
        private void PopulateRoofEdgeList(List<FootPrintRoof> footPrintRoofs)
        {
            List<List<Edge>> RoofsEdges = new List<List<Edge>>();
            foreach (FootPrintRoof FootPrintRoof in footPrintRoofs)
            {
                List<Edge> RoofEdgesList = new List<Edge>();
                List<Line> RoofEdgesLineList = new List<Line>();
                Options options = new Options();
                // Computing references gives each edge a Reference, which CreateGutters needs to
                // host a gutter on that edge.
                options.ComputeReferences = true;

                foreach (GeometryObject geometry in FootPrintRoof.get_Geometry(options))
                {
                    Solid Sol = geometry as Solid;
                    if (null != Sol && 0 < Sol.Faces.Size)
                    {
                        EdgeArrayIterator iter = Sol.Edges.ForwardIterator();

                        iter.Reset();
                        while (iter.MoveNext())
                        {

                            Edge current = iter.Current as Edge;

                            // Arc or other curved edges go into the edge list but not into the
                            // line list.
                            if (current.AsCurve() is Line)
                            {
                                RoofEdgesLineList.Add(current.AsCurve() as Line);
                            }
                            if (null != current)
                            {
                                RoofEdgesList.Add(current);
                            }
                        }
                    }
                }
                RoofsLineList.Add(RoofEdgesLineList.ToList());
                RoofsEdges.Add(RoofEdgesList);
            }
            RoofsEgdeList = RoofsEdges.ToList();
        }
        /// <summary>
        /// Finds the gutter type whose name matches GutterType. For each roof it keeps the edges
        /// whose two endpoints share both Z and Y, meaning level edges running along X, and places
        /// one gutter on the lowest of these. The matching uses exact floating-point equality, so
        /// each roof needs at least one such edge.
        /// </summary>
        public void CreateGutters()
        {

            List<List<Edge>> Edges = RoofsEgdeList.ToList();
            string GutterTypeName = _velmeBexDataModel.ArchiticturalInfo.GutterType;
            FilteredElementCollector collector = new FilteredElementCollector(_doc);
            collector.OfClass(typeof(GutterType));
            var gutterType = collector.Where(x => x.Name == GutterTypeName).FirstOrDefault() as GutterType;
            foreach (var EdgeList in Edges)
            {
                var EdgeToPlaceGutter = EdgeList
                     .Where(x => x.AsCurve().GetEndPoint(0).Z == x.AsCurve().GetEndPoint(1).Z && x.AsCurve().GetEndPoint(0).Y == x.AsCurve().GetEndPoint(1).Y)
                     .OrderBy(x => x.AsCurve().GetEndPoint(0).Z)
                     .FirstOrDefault();

                var Gutter = _doc.Create.NewGutter(gutterType, EdgeToPlaceGutter.Reference);
                // Shifts each gutter horizontally by -50 mm, converted to internal units.
                Gutter.HorizontalOffset = UnitUtils.ConvertToInternalUnits(-50, UnitTypeId.Millimeters);
            }



        }

    }

}
