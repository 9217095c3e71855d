/*
 * Builds the Revit model's structural grids, footprint roofs with skylights, and wall girts with
 * optional blocking from the data model, using millimetre inputs converted to feet. CreateNewGrids
 * creates Grid elements and records their endpoints in VerticalGridLines and HorizontalGridLines,
 * without the mark overrun and still in millimetres. SetRoof rebuilds footPrintRoofs and fills the
 * roof edge list from them. Only after that does it add gutters and flashing, then skylight roofs
 * joined to every main roof. SetGirts finds the girt family type and asks GirtVertexCalculator for
 * lines per shed face. It stores those lines in GirtsInfo and places rotated instances, plus
 * blocking when the data model asks for it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using VelmeBex.BuildingVerticesCalculator;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        /// <summary>
        /// For n x entries this makes n+1 vertical grids and for m y entries m+1 horizontal grids,
        /// with the extra closing grid keeping Revit's default name; x spacings 6000 and 6000 with
        /// offsetX 0 give vertical grids at 0, 6000 and 12000.
        /// </summary>
        private void CreateNewGrids()
        {
            try
            {
                var offSetX = _velmeBexDataModel.ArchiticturalInfo.OffsetX;
                var offSetY = _velmeBexDataModel.ArchiticturalInfo.OffsetY;
                var gridMarkOffset = _velmeBexDataModel.ArchiticturalInfo.GridMarkOffset;
                // Sorting by Id fixes which spacing each grid consumes, so reordering Ids moves
                // grids.
                var xGrids = _velmeBexDataModel.XGrids.OrderBy(x => x.Id).ToList();
                var yGrids = _velmeBexDataModel.YGrids.OrderBy(x => x.Id).ToList();
                // The total x width sets the length of the horizontal grids, and the total y width
                // sets the length of the vertical grids.
                var xSpacing = xGrids.Select(x => x.Spacing).Sum();
                var ySpacing = yGrids.Select(x => x.Spacing).Sum();
                var sum = 0.0;

                //Verical Grids Processing
                foreach (var item in xGrids)
                {
                    // Each vertical grid overruns the building by gridMarkOffset at both ends,
                    // below offsetY and above the top edge.
                    var start = new XYZ(sum + offSetX, offSetY - gridMarkOffset, 0);
                    var end = new XYZ(sum + offSetX, ySpacing + offSetY + gridMarkOffset, 0);
                    var line = Line.CreateBound(Helpers.ConvertToFeet(end), Helpers.ConvertToFeet(start));
                    var grid = Grid.Create(_doc, line);
                    grid.Name = item.Id;
                    _grids.Add(grid);
                    // The recorded tuple removes the overrun again, so Item1 is the top footprint
                    // edge and Item2 the bottom, kept in millimetres rather than feet.
                    VerticalGridLines.Add(Tuple.Create(new XYZ(end.X, end.Y - gridMarkOffset, 0), new XYZ(start.X, start.Y + gridMarkOffset, 0), grid.Name));
                    sum += item.Spacing;
                }
                {
                    // Here sum equals xSpacing, so this closing grid sits on the far x edge.
                    var start = new XYZ(sum + offSetX, offSetY - gridMarkOffset, 0);
                    var end = new XYZ(sum + offSetX, ySpacing + offSetY + gridMarkOffset, 0);
                    var line = Line.CreateBound(Helpers.ConvertToFeet(end), Helpers.ConvertToFeet(start));
                    var grid = Grid.Create(_doc, line);
                    _grids.Add(grid);
                    VerticalGridLines.Add(Tuple.Create(new XYZ(end.X, end.Y - gridMarkOffset, 0), new XYZ(start.X, start.Y + gridMarkOffset, 0), grid.Name));

                }
                // Horizontal grids start at the top and walk down, so the first Id is topmost; y
                // spacings 5000 and 4000 give grids at 9000 and 4000, then a closing grid at 0.
                sum = yGrids.Select(x => x.Spacing).Sum();
                for (int j = 0; j < yGrids.Count; j++)
                {
                    var start = new XYZ(offSetX - gridMarkOffset, sum + offSetY, 0);
                    var end = new XYZ(xSpacing + offSetX + gridMarkOffset, sum + offSetY, 0);
                    var line = Line.CreateBound(Helpers.ConvertToFeet(start), Helpers.ConvertToFeet(end));
                    var grid = Grid.Create(_doc, line);
                    grid.Name = yGrids[j].Id;
                    _grids.Add(grid);
                    // The stored endpoints drop the overrun, running left to right across the
                    // footprint.
                    HorizontalGridLines.Add(Tuple.Create(new XYZ(start.X + gridMarkOffset, start.Y, 0), new XYZ(end.X - gridMarkOffset, end.Y, 0), grid.Name));
                    sum -= yGrids[j].Spacing;
                }

                {
                    // After the loop sum is 0, so this closing grid lies on offsetY.
                    var start = new XYZ(offSetX - gridMarkOffset, sum + offSetY, 0);
                    var end = new XYZ(xSpacing + offSetX + gridMarkOffset, sum + offSetY, 0);
                    var line = Line.CreateBound(Helpers.ConvertToFeet(start), Helpers.ConvertToFeet(end));
                    var grid = Grid.Create(_doc, line);
                    _grids.Add(grid);
                    HorizontalGridLines.Add(Tuple.Create(new XYZ(start.X + gridMarkOffset, start.Y, 0), new XYZ(end.X - gridMarkOffset, end.Y, 0), grid.Name));
                }

                // Re-sorting by Y makes HorizontalGridLines run bottom to top, the reverse of
                // creation order.
                HorizontalGridLines = HorizontalGridLines.OrderBy(x => x.Item1.Y).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void DeletePreviousGrids()
        {
            var collector = new FilteredElementCollector(_doc);
            // Only grid instances are collected, so grid types stay in the document.
            var gridsFromDoc = collector.OfCategory(BuiltInCategory.OST_Grids).WhereElementIsNotElementType().ToElements();

            if (gridsFromDoc == null) return;

            foreach (var element in gridsFromDoc) { _doc.Delete(element.Id); }
        }

        public void SetRoof()
        {
            try
            {
                // The pitch in degrees becomes a slope ratio, so 10° gives tan ≈ 0.176;
                // CreateRoofFootPrint receives it negated.
                double roofPitch = Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
                var baseLevel = _Levels.Item1;
                var cladingType = _velmeBexDataModel.ArchiticturalInfo.RoofCladdingType;
                var skyLightType = _velmeBexDataModel.ArchiticturalInfo.SkyLightType;
                // footPrintRoofs is replaced on each call, so edges, gutters and flashing see only
                // the roofs built here.
                footPrintRoofs = new List<FootPrintRoof>();
                var skyLightRoofs = new List<FootPrintRoof>();

                foreach (var roof in GetRoofVertixList())
                {
                    footPrintRoofs.Add(CreateRoofFootPrint(baseLevel, roof, -roofPitch, cladingType, RoofOffset));
                }
                // The edge list is filled only after every main roof exists and before gutters and
                // flashing are created.
                PopulateRoofEdgeList(footPrintRoofs);
                CreateGutters();
                CreateFlashing();

                foreach (var skyPoints in GetRoofSkyLightVertixList())
                {
                    // Skylight roofs share the level, slope and RoofOffset of the main roofs but
                    // use the skylight type.
                    skyLightRoofs.Add(CreateRoofFootPrint(baseLevel, skyPoints, -roofPitch, skyLightType, RoofOffset));
                }
                foreach (var item in footPrintRoofs)
                {
                    foreach (var sky in skyLightRoofs)
                    {
                        // Every skylight is joined to every main roof, so 2 roofs and 3 skylights
                        // make 6 joins.
                        Helpers.Join(_doc, sky, item);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void SetGirts()
        {
            // Item3 hosts the blocking, while the Item1 and Item2 elevations, in millimetres,
            // bound the girt heights.
            var baseLevel = _Levels.Item3;
            var topLevel = _Levels.Item2;
            var h1mm = UnitUtils.ConvertFromInternalUnits(_Levels.Item1.Elevation, UnitTypeId.Millimeters);
            var h2mm = UnitUtils.ConvertFromInternalUnits(topLevel.Elevation, UnitTypeId.Millimeters);

            var familySymbols = new FilteredElementCollector(_doc).OfClass(typeof(FamilySymbol)).WhereElementIsElementType().Cast<FamilySymbol>();
            var selectedGirt = familySymbols.Where(o => o.FamilyName == _velmeBexDataModel.Girts.GirtFamilyName && o.Name == _velmeBexDataModel.Girts.GirtFamilyType).FirstOrDefault();
            // Without a matching family name and type, no girts or blocking are placed.
            if (selectedGirt == null) return;

            // Parameters "d", "b" and "Foot Length" are read in feet, and a missing parameter
            // later counts as 0.
            var gDepth = selectedGirt?.LookupParameter("d")?.AsDouble();
            var gHeight = selectedGirt?.LookupParameter("b")?.AsDouble();
            var gLengthFoot = selectedGirt?.LookupParameter("Foot Length")?.AsDouble() ?? 0;

            var gDepthMM = UnitUtils.ConvertFromInternalUnits(gDepth ?? 0, UnitTypeId.Millimeters);
            // The height adds both feet: b 0.5 ft plus 2 × 0.1 ft foot length is 0.7 ft, about
            // 213.36 mm.
            var gHeightFootMM = UnitUtils.ConvertFromInternalUnits((gHeight ?? 0) + (gLengthFoot * 2), UnitTypeId.Millimeters);
            var isGable = _velmeBexDataModel.ArchiticturalInfo.IsGable;

            var GirtsVertexCalculator = new GirtVertexCalculator(ShedFaces, _velmeBexDataModel.Girts,
                VerticalColumnLocation,
                h2mm,
                h1mm,
                gDepthMM,
                VerticalBeamLocation,
                isGable,
                gHeightFootMM
           );

            var girtLines = GirtsVertexCalculator.GetGirtsLines();

            // Lines and sizes are kept in millimetres in GirtsInfo, before conversion to feet.
            GirtsInfo = (girtLines, gDepthMM, gHeightFootMM);

            foreach (var item in girtLines)
            {
                double rotationAngle = 0;
                // North and West faces rotate +90° and South and East −90°, while any other face
                // type keeps 0.
                switch (item.Key)
                {
                    case ShedFaceType.North:
                        rotationAngle = Math.PI / 2;
                        break;
                    case ShedFaceType.South:
                        rotationAngle = -Math.PI / 2;
                        break;
                    case ShedFaceType.East:
                        rotationAngle = -Math.PI / 2;
                        break;
                    case ShedFaceType.West:
                        rotationAngle = Math.PI / 2;
                        break;
                }
                // The family type must be active before instances are created from it.
                if (!selectedGirt.IsActive)
                    selectedGirt.Activate();
                // Lines go to feet, no level is given, and the end gap is passed negated for both
                // ends.
                item.Value.ConvertToFeet().CreateFamilyInstances(_doc, selectedGirt, null, rotationAngle, StructuralInstanceUsage.HorizontalBracing, -_velmeBexDataModel.Girts.GirtEndGap_Lap.ConvertToFeet(), -_velmeBexDataModel.Girts.GirtEndGap_Lap.ConvertToFeet());
            }


            if (_velmeBexDataModel.Girts.IsBlockingExist)
            {
                FamilySymbol selectedGirtBlocking;
                if (_velmeBexDataModel.Girts.IsSameAsGirts)
                    selectedGirtBlocking = selectedGirt;
                else
                    selectedGirtBlocking = familySymbols.Where(o => o.FamilyName == _velmeBexDataModel.Girts.GirtBlockingFamilyName && o.Name == _velmeBexDataModel.Girts.GirtBlockingFamilyType).FirstOrDefault();
                // Returning here leaves the girts already placed in the document.
                if (selectedGirtBlocking == null) return;

                // Blocking uses the girt "b" size in millimetres, without the feet added for
                // gHeightFootMM.
                var girtBlockingObj = new GirtBlockingVertixCalculator(VerticalColumnLocation, h2mm, h1mm, _velmeBexDataModel.Girts.GirtBlockingSpacing, isGable, ((double)gHeight).ConvertToMM());

                var blockingLines = girtBlockingObj.GetGirtBlockingVertixLines(girtLines);
                var ra1 = Math.PI / 2;
                var ra2 = -Math.PI / 2;
                // Both blocking sets are hosted on the Item3 level, Item1 lines at +90° and Item2
                // lines at −90°.
                blockingLines.Item1.ConvertToFeet().CreateFamilyInstances(_doc, selectedGirtBlocking, baseLevel, ra1, StructuralInstanceUsage.HorizontalBracing);
                blockingLines.Item2.ConvertToFeet().CreateFamilyInstances(_doc, selectedGirtBlocking, baseLevel, ra2, StructuralInstanceUsage.HorizontalBracing);
            }
        }
    }
}
