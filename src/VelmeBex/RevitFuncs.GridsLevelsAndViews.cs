/*
 * Positions the building's levels and tidies its output views from the data in _velmeBexDataModel.
 * SetLevels picks four levels by name, sets their elevations and stores them in the _Levels tuple.
 * GetBoundinBoxInfo reads Apex and GL back from that tuple, so SetViews depends on SetLevels
 * having run first. SetViews picks output plan and section views and builds three rectangular crop
 * loops around the roof vertices. It renames and shifts the grid elevation views to their grid
 * lines, then crops every selected view. SetGrids only hands off to CreateNewGrids.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {

        public void SetLevels()
        {
            try
            {
                
                // Sorting by elevation means each FirstOrDefault below returns the lowest level
                // whose name matches.
                List<Level> levels = new FilteredElementCollector(_doc)
                .OfClass(typeof(Level))
                .Cast<Level>()
                .OrderBy(x => x.Elevation)
                .ToList();
                // Matching is a substring test on the upper-cased name, so a name such as "GL+0"
                // matches the GL search.
                var GL = levels.Where(x => x.Name.ToUpper().Contains("GL")).FirstOrDefault();
                var FFL = levels.Where(x => x.Name.ToUpper().Contains("FFL") || x.Name.ToUpper().Contains("GFL")).FirstOrDefault();
                // The Knee search leaves out the GL and FFL levels already chosen, so neither can
                // be picked again. The Apex search below has no such exclusion.
                var Knee = levels.Where(x => x != GL && x != FFL).Where(x => x.Name.ToUpper().Contains("KNEE") || x.Name.ToUpper().Contains("EL")).FirstOrDefault();
                var Apex = levels.Where(x => x.Name.ToUpper().Contains("APEX") || x.Name.ToUpper().Contains("AL")).FirstOrDefault();


                // FFL is the zero datum. If any of the four lookups found nothing, this block
                // throws, and the catch rethrows the exception.
                FFL.Elevation = 0;
                // Ground level sits below FFL. For example, GroundLevel 150 gives an elevation of
                // -150 mm, converted to internal units.
                GL.Elevation = -UnitUtils.ConvertToInternalUnits(_velmeBexDataModel.ArchiticturalInfo.GroundLevel, UnitTypeId.Millimeters);
                Knee.Elevation = UnitUtils.ConvertToInternalUnits(_velmeBexDataModel.ArchiticturalInfo.KneeHeight, UnitTypeId.Millimeters);
                Apex.Elevation = UnitUtils.ConvertToInternalUnits(GetApexHeight(), UnitTypeId.Millimeters);

                // Tuple order is Apex, Knee, FFL, GL. GetBoundinBoxInfo reads Item1 as Apex and
                // Item4 as GL.
                _Levels = (Apex, Knee, FFL, GL);
            }
            catch (Exception)
            {

                throw;
            }
          

         
        }
        public void SetGrids()
        {
            try
            {           
                CreateNewGrids();
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetViews()
        {
            var views = new FilteredElementCollector(_doc)
                .OfClass(typeof(Autodesk.Revit.DB.View))
                .Cast<Autodesk.Revit.DB.View>().ToList();

            var viewsheets = views.Where(x => x is ViewSheet)
                .Cast<ViewSheet>().ToList();

            // The ?. check skips plans that lack a Series parameter or have no string value,
            // before Contains is called. Plans with "SITE" in the name are never cropped.
            var viewsplan = views.Where(x => x is ViewPlan)
                .Cast<ViewPlan>().ToList()
                .Where(x => x.LookupParameter("Series")?.AsString() != null && x.LookupParameter("Series").AsString().Contains("Output"))
                .Where(x => !x.Name.Contains("SITE"))
                .ToList();

            // Only output sections whose names contain "ELEVATION" take part in the renaming,
            // shifting and cropping below.
            var viewsections = views.Where(x => x is ViewSection)
                .Cast<ViewSection>().ToList()
                .Where(x => x.LookupParameter("Series")?.AsString() != null && x.LookupParameter("Series").AsString().Contains("Output"))
                .Where(x => x.Name.Contains("ELEVATION"))
                .ToList();

            // The bounds come back in millimetres, including a 500 mm margin.
            GetBoundinBoxInfo(out double Xmin, out double Xmax, out double Ymin, out double Ymax, out double Zmin, out double Zmax);

            // Each loop is a closed rectangle in one plane: the plan loop at Z = 0, the xz loop at
            // Y = 0 and the yz loop at X = 0. That lets views facing different ways each find a
            // loop they accept.
            var planCropLoop = CurveLoop.Create(new List<Curve>{
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmin,Ymin,0)),Helpers.ConvertToFeet(new XYZ(Xmax,Ymin,0))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmax,Ymin,0)), Helpers.ConvertToFeet(new XYZ(Xmax,Ymax,0))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmax,Ymax,0)), Helpers.ConvertToFeet(new XYZ(Xmin,Ymax,0))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmin,Ymax,0)), Helpers.ConvertToFeet(new XYZ(Xmin,Ymin,0)))
                });
            var xzCropLoop = CurveLoop.Create(new List<Curve>{
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmin,0,Zmin)),Helpers.ConvertToFeet(new XYZ(Xmax,0,Zmin))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmax,0,Zmin)), Helpers.ConvertToFeet(new XYZ(Xmax,0,Zmax))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmax,0,Zmax)), Helpers.ConvertToFeet(new XYZ(Xmin,0,Zmax))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(Xmin,0,Zmax)), Helpers.ConvertToFeet(new XYZ(Xmin,0,Zmin)))
                });

           var yzCropLoop = CurveLoop.Create(new List<Curve>{
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(0,Ymin,Zmin)),Helpers.ConvertToFeet(new XYZ(0,Ymax,Zmin))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(0,Ymax,Zmin)), Helpers.ConvertToFeet(new XYZ(0,Ymax,Zmax))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(0,Ymax,Zmax)), Helpers.ConvertToFeet(new XYZ(0,Ymin,Zmax))),
                    Line.CreateBound(Helpers.ConvertToFeet(new XYZ(0,Ymin,Zmax)), Helpers.ConvertToFeet(new XYZ(0,Ymin,Zmin)))
                });
            // CropView tries these loops in this order, by index.
            List<CurveLoop> cropLoops = new List<CurveLoop>() { planCropLoop, xzCropLoop, yzCropLoop };



            var viewelevationlongitudinal = viewsections
                .Where(x => x.Name.Contains("@")).ToList();


            // Elevations with a digit in their name are matched to vertical grid lines. Those
            // without a digit are matched to horizontal grid lines.
            var viewlongitudesSnumber = viewelevationlongitudinal.Where(x => x.Name.Any(n => Char.IsDigit(n)));



            // The "99" view is renamed after the last vertical grid label, so the loop below can
            // find it by that label.
            var viewLongitudeS = viewlongitudesSnumber.Where(x => x.Name.Contains("99")).FirstOrDefault();


            if (viewLongitudeS != null)
            {
                viewLongitudeS.Name = "Structural elevation @ grid " + VerticalGridLines.LastOrDefault().Item3;
            }
            var viewLongitudesSchar = viewelevationlongitudinal.Where(x => !x.Name.Any(n => Char.IsDigit(n)));

            // Among the digit-free elevations, the one with "Z" in its name is renamed after the
            // first horizontal grid label.
            var viewLongitudeZ = viewLongitudesSchar.Where(x => x.Name.Contains("Z")).FirstOrDefault();
            if (viewLongitudeZ != null)
            {
                viewLongitudeZ.Name = "Structural elevation @ grid " + HorizontalGridLines.FirstOrDefault().Item3;
            }
            foreach (var VLGrid in VerticalGridLines)
            {
                
                    // The grid label is the last token after splitting on spaces and '@'. For
                    // example, "Structural elevation @ grid 3" gives "3".
                    var currentview = viewlongitudesSnumber.Where(x => x.Name.Split(' ', '@').Last() == VLGrid.Item3).FirstOrDefault();
                    if (currentview != null)
                    {

                        // Shift equals grid X minus view origin X minus 150 mm. The last grid adds
                        // 300 mm, so its net offset is +150 mm instead of -150 mm.
                        var xpos = Helpers.ConvertToFeet(VLGrid.Item1).X;
                    xpos -= currentview.Origin.X;
                    xpos -= UnitUtils.ConvertToInternalUnits(150, UnitTypeId.Millimeters);

                    if (VerticalGridLines.IndexOf(VLGrid) == VerticalGridLines.Count - 1)
                        {
                            xpos += UnitUtils.ConvertToInternalUnits(300, UnitTypeId.Millimeters);
                        }
                        // GetDependentElements(null) returns every element that depends on the
                        // view. All of them are moved together along X.
                        var viewlongitudegrids = currentview.GetDependentElements(null);
                        ElementTransformUtils.MoveElements(_doc, viewlongitudegrids, new XYZ(xpos, 0, 0));
                        CropView(currentview, cropLoops);

                    }


            }
            // Same as the vertical case, but along Y, using the digit-free elevations.
            foreach (var HLGrid in HorizontalGridLines)
            {

                var currentview = viewLongitudesSchar.Where(x => x.Name.Split(' ', '@').Last() == HLGrid.Item3).FirstOrDefault();
                if (currentview != null)
                {

                    var ypos = Helpers.ConvertToFeet(HLGrid.Item1).Y;
                    ypos -= currentview.Origin.Y;
                    ypos -= UnitUtils.ConvertToInternalUnits(150, UnitTypeId.Millimeters);

                    if (HorizontalGridLines.IndexOf(HLGrid) == HorizontalGridLines.Count - 1)
                    {
                        ypos += UnitUtils.ConvertToInternalUnits(300, UnitTypeId.Millimeters);
                    }
                    var viewlongitudegrids = currentview.GetDependentElements(null);
                    ElementTransformUtils.MoveElements(_doc, viewlongitudegrids, new XYZ(0, ypos, 0));
                    CropView(currentview, cropLoops);

                }


            }

            // Every selected output plan and elevation is cropped. The grid elevations above are
            // in viewsections too, so they get cropped a second time.
            viewsplan.ToList().ForEach(x =>
            {
               
                CropView(x, cropLoops);

            });
            viewsections.ToList().ForEach(x =>
            {

                CropView(x, cropLoops);

            });
        }

        /// <summary>
        /// The extents are the min and max of all roof vertices, converted to millimetres and
        /// widened by 500 mm on each side. Z runs from GL minus 500 to Apex plus 500. Min and Max
        /// throw if the roof vertex list is empty.
        /// </summary>
        private void GetBoundinBoxInfo(out double Xmin, out double Xmax, out double Ymin, out double Ymax, out double Zmin, out double Zmax)
        {
            var points = GetRoofVertixList().SelectMany(x => x).ToList();
            Xmin = UnitUtils.ConvertFromInternalUnits(points.Min(x => x.X), UnitTypeId.Millimeters) - 500;
            Xmax = UnitUtils.ConvertFromInternalUnits(points.Max(x => x.X), UnitTypeId.Millimeters) + 500;
            Ymin = UnitUtils.ConvertFromInternalUnits(points.Min(x => x.Y), UnitTypeId.Millimeters) - 500;
            Ymax = UnitUtils.ConvertFromInternalUnits(points.Max(x => x.Y), UnitTypeId.Millimeters) + 500;

            var GL = _Levels.Item4;
            Zmin = UnitUtils.ConvertFromInternalUnits(GL.Elevation, UnitTypeId.Millimeters) - 500;

            var Apex = _Levels.Item1;

            Zmax = UnitUtils.ConvertFromInternalUnits(Apex.Elevation, UnitTypeId.Millimeters) + 500;
            // For a non-gable roof, Zmax rises by (first vertical grid Y − Ymax) × tan(pitch). For
            // example, a difference of 1000 at a 10° pitch adds about 176.
            if (!_velmeBexDataModel.ArchiticturalInfo.IsGable)
            {
                Zmax += (VerticalGridLines.FirstOrDefault().Item1.Y - Ymax) * Math.Tan(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);

            }
        }



        /// <summary>
        /// Each loop is tried in turn, and an exception from SetCropShape is swallowed, so this
        /// method never throws. The view keeps the last loop it accepted.
        /// </summary>
        private void CropView(Autodesk.Revit.DB.View view, List<CurveLoop> curves)
        {
            try
            {
                view.GetCropRegionShapeManager().SetCropShape(curves[0]);
            }
            catch 
            {

            }
            try
            {
                
                    view.GetCropRegionShapeManager().SetCropShape(curves[1]);
                }
                catch
            {

            }
            try
            {
               
                    view.GetCropRegionShapeManager().SetCropShape(curves[2]);
                }
                catch
                {

                }

        }

    }
}
