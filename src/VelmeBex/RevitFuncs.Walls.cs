/*
 * Builds the four perimeter walls of a rectangular shed in the Revit document from the data model,
 * then hosts door and window instances in them and frames each opening with studs, headers and,
 * for windows, a sill member. SetWalls works out the rectangle from the grid spacings and offsets
 * and creates the walls corner to corner. It attaches the walls at indices 0 and 2 to roofs
 * through TryAttachWallTopToRoofs, duplicates custom opening types, and then matches openings to
 * each wall by grid id. The wall index also selects the grid id, face type and wallOffsets entry,
 * so these lists must keep the same order. Every wall's openings end up as one ShedFace in
 * ShedFaces.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        #region Create Structure

        /// <summary>
        /// Creates elements in _doc, so it needs an open transaction, as Revit requires for any
        /// change to a document. Errors that are not caught locally reach the outer catch, which
        /// rethrows them and stops the rest of the build.
        /// </summary>
        public void SetWalls()
        {
            try
            {
                double OffsetX = _velmeBexDataModel.ArchiticturalInfo.OffsetX;
                double OffsetY = _velmeBexDataModel.ArchiticturalInfo.OffsetY;

                // Only the summed spacings are taken from these sorted copies, and a sum does not
                // depend on order; the grid ids further down are read from the unsorted model
                // lists.
                var XGrids = _velmeBexDataModel.XGrids.OrderBy(x => x.Id).ToList();
                var YGrids = _velmeBexDataModel.YGrids.OrderBy(x => x.Id).ToList();

                // These are the rectangle's sizes in millimetres: spacings of 3000 and 3000 give
                // TotalX = 6000.
                double TotalX = XGrids.Select(x => x.Spacing).Sum();
                double TotalY = YGrids.Select(x => x.Spacing).Sum();

                string wallTypeName = _velmeBexDataModel.ArchiticturalInfo.WallCladdingType;

                var ele = new FilteredElementCollector(_doc);
                ele.OfClass(typeof(Autodesk.Revit.DB.WallType));

                // When no wall type has this name, wallType is null, so reading Width on the next
                // line throws and the outer catch rethrows.
                Autodesk.Revit.DB.WallType wallType = ele.Where(x => x.Name == wallTypeName).FirstOrDefault() as Autodesk.Revit.DB.WallType;

                double wallWidthmm = UnitUtils.ConvertFromInternalUnits(wallType.Width, UnitTypeId.Millimeters);
                double verminGap = _velmeBexDataModel.ArchiticturalInfo.VerminGap;
                // Each corner sits midSize outside the grid rectangle; a 100 mm wall with a 20 mm
                // vermin gap gives 50 + 20 = 70.
                double midSize = wallWidthmm / 2 + verminGap;


                var kneeLevel = _Levels.Item2;
                var TopLevel = _Levels.Item1;

                var floorLevel = _Levels.Item3;

                List<XYZ> ps = new List<XYZ>();

                var ws = new List<Wall>();

                // Corners run (minX,minY), (minX,maxY), (maxX,maxY), (maxX,minY); with zero
                // offsets, 6000 by 4000 and midSize 70 that is (-70,-70), (-70,4070), (6070,4070),
                // (6070,-70). Wall i goes from corner i to corner i+1.
                ps.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - midSize, OffsetY - midSize, 0)));
                ps.Add(Helpers.ConvertToFeet(new XYZ(OffsetX - midSize, midSize + TotalY + OffsetY, 0)));
                ps.Add(Helpers.ConvertToFeet(new XYZ(midSize + TotalX + OffsetX, midSize + TotalY + OffsetY, 0)));
                ps.Add(Helpers.ConvertToFeet(new XYZ(midSize + TotalX + OffsetX, OffsetY - midSize, 0)));

                for (int i = 0; i < ps.Count; i++)
                {
                    // The modulo closes the loop, so wall 3 runs from the last corner back to
                    // corner 0.
                    int n = (i + 1) % ps.Count;
                    Line line = Line.CreateBound(ps[i], ps[n]);
                    // Walls 0 and 2 run along Y at the min and max X edges and rise to TopLevel;
                    // walls 1 and 3 stop at kneeLevel.
                    bool isShortSideWall = i == 0 || i == 2;
                    Level ToAttach = isShortSideWall ? TopLevel : kneeLevel;

                    // The level elevation is passed as the unconnected height, and the -50 base
                    // offset drops the base below floorLevel.
                    var wallElement = Wall.Create(
                        _doc,
                        line,
                        wallType.Id,
                        floorLevel.Id,
                        ToAttach.Elevation,
                        (-50d).ConvertToFeet(),
                        false,
                        false);
                    // Sets the location line to the core interior face, then ties the wall top to
                    // the chosen level; ?. skips either step when the parameter is absent.
                    wallElement.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM)?.Set((int)WallLocationLine.CoreInterior);
                    wallElement.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE)?.Set(ToAttach.Id);
                    ws.Add(wallElement);
                    if (isShortSideWall)
                    {
                        TryAttachWallTopToRoofs(wallElement);
                    }
                }
                var Openings = _velmeBexDataModel.OpeningAttachment.Where(x => x.CustomOpeningType != null).Select(x => x.CustomOpeningType).ToList();
                FamilySymbol sourceSymbol = null;
                foreach (var o in Openings)
                {
                    // Takes the first symbol of the named family. Duplicate then creates a new
                    // type under the opening's own name.
                    sourceSymbol = new FilteredElementCollector(_doc)
         .OfClass(typeof(FamilySymbol))
         .WhereElementIsElementType()
         .Cast<FamilySymbol>()
         .Where(s => s.FamilyName == o.FamilyName)?.FirstOrDefault();
                    // Any exception in this block, such as a null sourceSymbol, is swallowed, so
                    // that custom type is skipped and the loop moves on.
                    try
                    {
                        FamilySymbol sym = sourceSymbol.Duplicate(o.Name) as FamilySymbol;
                        if (!sym.IsActive)
                        {
                            sym.Activate();
                        }
                        // Width and Height are written only when the duplicated type has
                        // parameters with those names.
                        sym.LookupParameter("Width")?.Set(o.Width.ConvertToFeet());
                        sym.LookupParameter("Height")?.Set(o.Height.ConvertToFeet());
                    }
                    catch (Exception ex)
                    {

                    }
                }
                var openingAttachments = _velmeBexDataModel.OpeningAttachment;
                // GridsId must follow wall order: wall 0 sits on the first X grid, wall 1 on the
                // first Y grid, wall 2 one past the last X grid (last id "3" gives "4"), and wall
                // 3 on the id from GetFirstLetterAfter. X grid ids must parse as numbers, or
                // double.Parse throws.
                var x1 = _velmeBexDataModel.XGrids.FirstOrDefault().Id;
                var x2 = (double.Parse(_velmeBexDataModel.XGrids.LastOrDefault().Id) + 1).ToString();
                var y1 = _velmeBexDataModel.YGrids.FirstOrDefault().Id;
                var y2 = GetFirstLetterAfter(_velmeBexDataModel.YGrids.Count + 1);
                List<string> GridsId = new List<string>() { x1, y1, x2, y2 };

                var grouped = openingAttachments.GroupBy(x => x.GridId);

                // Starts false for wall 0, which runs along Y, and is flipped after each wall, so
                // walls 1 and 3 measure opening positions along X.
                bool alongXGrids = false;
                // X and Y shift opening points from the grid origin onto wall i's edge. Z is wall
                // i's stud rotation in degrees, converted to radians when the studs are placed.
                var wallOffsets = new List<XYZ>()
                {
                new XYZ(0,0,0),
                new XYZ(0,TotalY,90),
                new XYZ(TotalX,0,180),
                new XYZ(0,0,270)
                };
                for (int i = 0; i < ws.Count; i++)
                {

                    var openingInfos = new List<OpeningInfo>();
                    // GroupBy keys are unique, so this yields at most one group per wall.
                    var wallGroups = grouped.Where(g => g.Key == GridsId[i]);
                    ShedFaceType shedFaceType = ShedFaceType.North;

                    switch (i)
                    {
                        case 0:
                            shedFaceType = ShedFaceType.West;
                            break;
                        case 1:
                            shedFaceType = ShedFaceType.North;
                            break;
                        case 2:
                            shedFaceType = ShedFaceType.East;
                            break;
                        case 3:
                            shedFaceType = ShedFaceType.South;
                            break;
                    }
                    foreach (var group in wallGroups)
                    {
                        foreach (var opening in group)
                        {
                            var fam = new FilteredElementCollector(_doc)
                                 .OfClass(typeof(FamilySymbol))
                                 .WhereElementIsElementType()
                                 .Cast<FamilySymbol>()
                                 .Where(o => o.FamilyName == opening.OpeningFamily && o.Name == opening.OpeningType)?.FirstOrDefault();
                            // An opening whose family and type pair is not loaded is skipped, with
                            // no instance, framing or OpeningInfo.
                            if (fam == null)
                                continue;

                            if (!fam.IsActive)
                            {
                                fam.Activate();
                                _doc.Regenerate();
                            }

                            // Both values are in Revit internal units; h.Value throws when the
                            // symbol has no GENERIC_HEIGHT parameter.
                            double? w = fam?.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM)?.AsDouble();
                            double? h = fam?.get_Parameter(BuiltInParameter.GENERIC_HEIGHT)?.AsDouble();
                            double hmm = h.Value;
                            hmm = UnitUtils.ConvertFromInternalUnits(hmm, UnitTypeId.Millimeters);

                            var t = opening.GetOpeningLocationFromZero(alongXGrids ? _velmeBexDataModel.XGrids : _velmeBexDataModel.YGrids);
                            // For example, with TotalY 4000, a location of 1000 and hmm 900, t
                            // becomes 2100 and the opening spans 2100 to 3000.
                            if (!alongXGrids) t = TotalY - t - hmm; // the Y grids run down from grid A at y TotalY
                            w = w.Value.ConvertToMM();

                            double headerHeight = opening.HeaderHeight;
                            double firstStudHight;

                            // The sill height is the head height minus w: a 2100 head and w = 1200
                            // give 900 mm, stored in feet. Non-window openings get a zero sill,
                            // and their head height is replaced by w.
                            firstStudHight = headerHeight - w ?? 0;
                            firstStudHight = firstStudHight.ConvertToFeet();
                            if (fam.Category.Name != "Windows")
                            {
                                firstStudHight = 0;
                                headerHeight = w.Value;
                            }
                            // The insertion point is the centre of the opening's span, t + hmm/2,
                            // placed on wall i's line.
                            XYZ xyz = !alongXGrids
                                ? Helpers.ConvertToFeet(new XYZ(0 + OffsetX + wallOffsets[i].X, t + hmm / 2 + OffsetY + wallOffsets[i].Y, 0))
                                : Helpers.ConvertToFeet(new XYZ(t + hmm / 2 + OffsetX + wallOffsets[i].X, 0 + OffsetY + wallOffsets[i].Y, 0));

                            var openingInstance = _doc.Create.NewFamilyInstance(xyz, fam, ws[i], floorLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                            // There is no ?. on this line, so a family without a head-height
                            // parameter throws here.
                            openingInstance.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).Set(headerHeight.ConvertToFeet());
                            // These framing parameters are zeroed only where the family defines
                            // them.
                            openingInstance.LookupParameter("Header 1")?.Set(0);
                            openingInstance.LookupParameter("Header 2")?.Set(0);
                            openingInstance.LookupParameter("Stud 1")?.Set(0);
                            openingInstance.LookupParameter("Stud 2")?.Set(0);
                            openingInstance.LookupParameter("Stud 3")?.Set(0);
                            openingInstance.LookupParameter("Sill member")?.Set(0);
                            // When this lookup finds nothing, the opening is still recorded, but
                            // no framing is placed.
                            var framingSymbol = new FilteredElementCollector(_doc)
         .OfClass(typeof(FamilySymbol))
         .WhereElementIsElementType()
         .Cast<FamilySymbol>()
         .Where(o => o.FamilyName == opening.FramingFamily && o.Name == opening.FramingType)?.FirstOrDefault();

                            // a1 and a2 are the opening's two side edges at floor height, kept in
                            // millimetres and converted only when lines are built.
                            XYZ a1 = !alongXGrids ?
                                new XYZ(0 + OffsetX + wallOffsets[i].X, t + OffsetY + wallOffsets[i].Y, 0) :
                                new XYZ(t + OffsetX + wallOffsets[i].X, 0 + OffsetY + wallOffsets[i].Y, 0);

                            XYZ a2 = !alongXGrids ?
                                new XYZ(0 + OffsetX + wallOffsets[i].X, t + hmm + OffsetY + wallOffsets[i].Y, 0) :
                                new XYZ(t + hmm + OffsetX + wallOffsets[i].X, 0 + OffsetY + wallOffsets[i].Y, 0);


                            // The sill height is converted back to millimetres, so OpeningInfo
                            // holds millimetre values throughout.
                            openingInfos.Add(new OpeningInfo(a1, a2, headerHeight, UnitUtils.ConvertFromInternalUnits(firstStudHight,UnitTypeId.Millimeters), fam.Category.Name == "Windows" ? OpeningType.Window : OpeningType.Door, shedFaceType));
                            if (framingSymbol is FamilySymbol famsymbol)
                            {
                                if (!famsymbol.IsActive)
                                {
                                    famsymbol.Activate();
                                }
                                // Non-numeric quantities make double.Parse throw, and the outer
                                // catch rethrows, which stops the whole wall build.
                                double studsQty = double.Parse(opening.StudsQty);
                                bool isHeaderVertical = opening.HeaderOrientation == "Vertical" ? true : false;
                                double headerQty = double.Parse(opening.HeaderQty);
                                int horizontalMemberAngle = i == 0 || i == 1 ? 90 : 270;
                                // The member width is read from "b" and falls back to "W"; if
                                // neither exists, memberWidth.Value throws.
                                var memberWidth = famsymbol.LookupParameter("b")?.AsDouble();
                                if (memberWidth == null)
                                {
                                    memberWidth = famsymbol.LookupParameter("W")?.AsDouble();
                                }
                                var sizespecs = UnitUtils.ConvertFromInternalUnits(memberWidth.Value, UnitTypeId.Millimeters);
                                double cml = 0;
                                // Each pass adds one stud outside each side edge, and the offset
                                // grows by one member width. With 45 mm members and 2 studs, the
                                // stud centres sit 22.5 and 67.5 mm beyond a1 and a2. Each stud
                                // runs from the floor up to headerHeight.
                                for (int j = 0; j < studsQty; j++)
                                {
                                    XYZ newPoint = !alongXGrids
                                        ? new XYZ(0, cml + sizespecs / 2, 0)
                                        : new XYZ(cml + sizespecs / 2, 0, 0);

                                    Line line = Line.CreateBound(Helpers.ConvertToFeet(a1 - newPoint), Helpers.ConvertToFeet(new XYZ(a1.X - newPoint.X, a1.Y - newPoint.Y, headerHeight)));
                                    CreateFramingFamilyInstance(line, famsymbol, floorLevel, wallOffsets[i].Z * Math.PI / 180.0, ZJustification.Origin, 0, 0);

                                    Line line1 = Line.CreateBound(Helpers.ConvertToFeet(a2 + newPoint), Helpers.ConvertToFeet(new XYZ(a2.X + newPoint.X, a2.Y + newPoint.Y, headerHeight)));
                                    CreateFramingFamilyInstance(line1, famsymbol, floorLevel, wallOffsets[i].Z * Math.PI / 180.0, ZJustification.Origin, 0, 0);
                                    cml += sizespecs;
                                }

                                double cml1 = 0;
                                for (int j = 0; j < headerQty; j++)
                                {
                                    // Vertical headers lie side by side across the wall's
                                    // thickness at head height. They step in X on walls 0 and 2
                                    // and in Y on walls 1 and 3.
                                    if (isHeaderVertical)
                                    {
                                        XYZ newPoint = !alongXGrids
                                        ? new XYZ(cml1 + sizespecs / 2, 0, 0)
                                        : new XYZ(0, cml1 + sizespecs / 2, 0);
                                        // Walls 1 and 2 lie on the max Y and max X edges, so the
                                        // sign flip makes their headers step toward the
                                        // rectangle's interior, as they do on walls 0 and 3.
                                        if (i == 1 || i == 2)
                                        {
                                            newPoint *= -1;
                                        }
                                        Line line = Line.CreateBound(Helpers.ConvertToFeet(new XYZ(a1.X + newPoint.X, a1.Y + newPoint.Y, headerHeight)), Helpers.ConvertToFeet(new XYZ(a2.X + newPoint.X, a2.Y + newPoint.Y, headerHeight)));
                                        CreateFramingFamilyInstance(line, famsymbol, floorLevel, Math.PI, ZJustification.Origin, 0, 0);

                                    }
                                    else
                                    {
                                        // Horizontal headers stack upward above the head: with 45
                                        // mm members, their centres sit at headerHeight + 22.5, +
                                        // 67.5, and so on.
                                        Line line = Line.CreateBound(Helpers.ConvertToFeet(new XYZ(a1.X, a1.Y, headerHeight + cml1 + sizespecs / 2)), Helpers.ConvertToFeet(new XYZ(a2.X, a2.Y, headerHeight + cml1 + sizespecs / 2)));
                                        CreateFramingFamilyInstance(line, famsymbol, floorLevel, horizontalMemberAngle * Math.PI / 180.0, ZJustification.Origin, 0, 0);
                                    }
                                    cml1 += sizespecs;
                                }

                                if (fam.Category.Name == "Windows")
                                {
                                    // The sill member is centred half a member width below the
                                    // sill height, so its top is flush with the sill.
                                    var sillHeightMM = UnitUtils.ConvertFromInternalUnits(firstStudHight, UnitTypeId.Millimeters);
                                    Line line = Line.CreateBound(Helpers.ConvertToFeet(new XYZ(a1.X, a1.Y, sillHeightMM - sizespecs / 2)), Helpers.ConvertToFeet(new XYZ(a2.X, a2.Y, sillHeightMM - sizespecs / 2)));
                                    CreateFramingFamilyInstance(line, famsymbol, floorLevel, horizontalMemberAngle * Math.PI / 180.0, ZJustification.Origin, 0, 0);
                                }
                            }
                        }
                    }
                    alongXGrids = !alongXGrids;
                    // A face is added for every wall, including walls with no openings, in the
                    // order West, North, East, South.
                    ShedFaces.Add(new ShedFace() { openingList = openingInfos, shedFaceType = shedFaceType });
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }



        /// <summary>
        /// Uses the cached footPrintRoofs when at least one of them is still valid; otherwise it
        /// collects every FootPrintRoof in the document. Roofs already attached at the top are
        /// skipped. A failed attachment is swallowed, so the remaining roofs are still tried.
        /// </summary>
        private void TryAttachWallTopToRoofs(Wall wall)
        {
            if (wall == null) return;
            var roofs = footPrintRoofs?.Any(r => r.IsValidObject) == true
                ? footPrintRoofs
                : new FilteredElementCollector(_doc).OfClass(typeof(FootPrintRoof)).Cast<RoofBase>();
            foreach (var roof in roofs)
            {
                if (roof == null)
                    continue;
                try
                {
                    // Avoid duplicate attachment
                    if (!wall.GetAttachmentIds(AttachmentLocation.Top).Contains(roof.Id))
                    {
                        wall.AddAttachment(roof.Id, AttachmentLocation.Top);
                    }
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
