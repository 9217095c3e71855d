/*
 * Places purlin, edge purlin and optional blocking family instances in the Revit document, working
 * from roof geometry held on the class. SetPurlins reads the apex and knee elevations and the main
 * and end rafter widths in millimetres. It passes these, with the grid, column and beam locations,
 * to a purlin vertex calculator and stores the resulting line dictionary in PurlinsInfo. It then
 * converts those lines with ConvertToFeet and creates the instances. Blocking lines are derived
 * from that same dictionary, so they can only be built after the purlin lines exist.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Linq;

namespace VelmeBex
{
    internal partial class RevitFuncs
    {
        public void SetPurlins()
        {
            var kneeLevel = _Levels.Item2;
            var apexLevel = _Levels.Item1;

            // Both elevations leave Revit internal units as millimetres, the unit the vertex
            // calculator is given.
            var topZvalue = UnitUtils.ConvertFromInternalUnits(apexLevel.Elevation, UnitTypeId.Millimeters);
            var bottomZvalue = UnitUtils.ConvertFromInternalUnits(kneeLevel.Elevation, UnitTypeId.Millimeters);


            var familySymbols = new FilteredElementCollector(_doc)
                              .OfClass(typeof(FamilySymbol))
                              .WhereElementIsElementType()
                              .Cast<FamilySymbol>();

            var rafterFamily = familySymbols
                .Where(o => o.FamilyName == _velmeBexDataModel.MainPortal.RafterFamily && o.Name == _velmeBexDataModel.MainPortal.RafterType)
                .FirstOrDefault();

            var EndRafterFamily = familySymbols
                .Where(o => o.FamilyName == _velmeBexDataModel.EndPortal.RafterFamily && o.Name == _velmeBexDataModel.EndPortal.RafterType)
                .FirstOrDefault();


            // The width is read from parameter "b", then from "bf"; if the rafter type is not
            // found or has neither parameter, the width becomes 0 at the conversion below.
            var eaveWidth = rafterFamily?.LookupParameter("b")?.AsDouble();

            if (!eaveWidth.HasValue)
            {
                eaveWidth = rafterFamily?.LookupParameter("bf")?.AsDouble();
            }

            // End portal rafters use the same "b" then "bf" lookup and the same fallback to 0.
            var gableWidth = EndRafterFamily?.LookupParameter("b")?.AsDouble();
             
            if (!gableWidth.HasValue)
            {
                gableWidth = EndRafterFamily?.LookupParameter("bf")?.AsDouble();
            }

            double eaveWidthValue = UnitUtils.ConvertFromInternalUnits(eaveWidth ?? 0, UnitTypeId.Millimeters);
            double gableWidthValue = UnitUtils.ConvertFromInternalUnits(gableWidth ?? 0, UnitTypeId.Millimeters);

            var purlin = familySymbols
                .Where(o => o.FamilyName == _velmeBexDataModel.Purlins.PurlinFamilyName && o.Name == _velmeBexDataModel.Purlins.PurlinFamilyType)
                .FirstOrDefault();


            // Without a matching purlin type the method exits here, so no edge purlins or blocking
            // are placed either.
            if (purlin is null)
                return;

            // Revit requires a family symbol to be active before instances of it can be placed.
            if(!purlin.IsActive)
            {
                purlin.Activate();
            }

            FamilySymbol? EdgePurlin = null;

            // When a separate edge type is requested but not found, EdgePurlin stays null: its
            // width becomes 0 and edge placement is skipped further down.
            if(_velmeBexDataModel.Purlins.EdgePurlinSameAsPurlin)
            {
                EdgePurlin = purlin;
            }    
            else
            {
                EdgePurlin = familySymbols.GetFamilySymbol(_velmeBexDataModel.Purlins.EdgePurlinFamilyName, _velmeBexDataModel.Purlins.EdgePurlinFamilyType);
            }

            if (EdgePurlin is not null && !EdgePurlin.IsActive)
            {
                EdgePurlin.Activate();
            }

            

            var widthPurlin = GetDimensionInmm(purlin, "b");
            var widthEdgePurlin = GetDimensionInmm(EdgePurlin, "b");

            var pvc = new BuildingVerticesCalculator.PurlinVertixCalculator(this._velmeBexDataModel.Purlins, this.VerticalGridLines,
                this.VerticalColumnLocation, this.VerticalBeamLocation, this.HorizontalGridLines,
                topZvalue, bottomZvalue, _velmeBexDataModel.ArchiticturalInfo.IsGable,
                _velmeBexDataModel.ArchiticturalInfo.RoofPitch, widthPurlin, widthEdgePurlin,
                eaveWidthValue, gableWidthValue, _velmeBexDataModel.ArchiticturalInfo.OverhangToBack,
                _velmeBexDataModel.ArchiticturalInfo.OverhangToFront
                );

            var output = pvc.GetPurlinsLinesDict();
            PurlinsInfo = output;

            // Edge lines are gathered from every roof plan location, so they are placed once with
            // EdgePurlin instead of in the Bottom and Top passes, which exclude PurlinType.Edge.
            var edgePurlinLines = output.Values
                .SelectMany(x => x.Where(type => type.Key == PurlinType.Edge))
                .SelectMany(x => x.Value)
                .ToList()
                .ConvertToFeet();

            double angle;

            // Pitch in degrees becomes radians; a 10° pitch gives about -0.1745 rad for the Bottom
            // lines.
            angle = -_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180;


            // The same negated PurlinEndGap_Lap value is passed for both line ends.
            output[RoofPlanLocation.Bottom].Where(x => x.Key != PurlinType.Edge).SelectMany(x => x.Value).ToList().ConvertToFeet()
                 .CreateFamilyInstances(_doc, purlin, null, angle, StructuralInstanceUsage.Purlin,
                 -_velmeBexDataModel.Purlins.PurlinEndGap_Lap.ConvertToFeet(),
                 -_velmeBexDataModel.Purlins.PurlinEndGap_Lap.ConvertToFeet());


            // Top-location purlins are only placed for gable roofs, rotated by the pitch with the
            // opposite sign.
            if (_velmeBexDataModel.ArchiticturalInfo.IsGable)
            {
                angle = _velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180; ;
                output[RoofPlanLocation.Top].Where(x => x.Key != PurlinType.Edge).SelectMany(x => x.Value).ToList().ConvertToFeet()
                .CreateFamilyInstances(_doc, purlin, null, angle, StructuralInstanceUsage.Purlin,
                 -_velmeBexDataModel.Purlins.PurlinEndGap_Lap.ConvertToFeet(),
                 -_velmeBexDataModel.Purlins.PurlinEndGap_Lap.ConvertToFeet());
            }

            if(EdgePurlin is not null)
            {
                // Edge purlins are placed with zero rotation, unlike the pitched Bottom and Top
                // purlins.
                edgePurlinLines.CreateFamilyInstances(_doc, EdgePurlin, null, 0,StructuralInstanceUsage.Purlin,
                             -_velmeBexDataModel.Purlins.PurlinEndGap_Lap.ConvertToFeet(),
                                 -_velmeBexDataModel.Purlins.PurlinEndGap_Lap.ConvertToFeet());
            }




            if (_velmeBexDataModel.Purlins.IsBlockingExist)
            {
                FamilySymbol? PurlinBlocking = null;

                if(_velmeBexDataModel.Purlins.IsSameAsPurlins)
                {
                    PurlinBlocking = purlin;
                }    
                else
                {
                    PurlinBlocking = familySymbols.GetFamilySymbol(_velmeBexDataModel.Purlins.PurlinBlockingFamilyName, _velmeBexDataModel.Purlins.PurlinBlockingFamilyType);
                }
                
                // Returning here skips only the blocking, because all purlins have already been
                // created.
                if (PurlinBlocking is null)
                    return;

                // The calculator receives the full purlin dictionary, including edge lines,
                // together with the edge and main purlin widths in millimetres.
                var pbvc = new BuildingVerticesCalculator.PurlinBlockingVertixCalculator(
                    this.VerticalColumnLocation, 
                    _velmeBexDataModel.ArchiticturalInfo.KneeHeight,
                    GetApexHeight(),
                    _velmeBexDataModel.Purlins.PurlinBlockingSpacing,
                    _velmeBexDataModel.ArchiticturalInfo.IsGable, 
                    output, GetDimensionInmm(EdgePurlin, "b"), GetDimensionInmm(purlin, "b")
                    );

                var outputmm = pbvc.GetPurlinBlockingVertixLines();

                // Blocking is created with zero rotation and without the end gap values used for
                // purlins.
                outputmm.ConvertToFeet().CreateFamilyInstances(_doc, PurlinBlocking, null, 0, StructuralInstanceUsage.Purlin);
            }

        }
        /// <summary>
        /// Returns 0 when the symbol is null or lacks the parameter, and otherwise converts the
        /// internal value with ConvertToMM; unlike the rafter width lookup, there is no "bf"
        /// fallback.
        /// </summary>
        private double GetDimensionInmm(FamilySymbol? familySymbol, string DimensionToLookUp)
        {
            var dimension = familySymbol?.LookupParameter(DimensionToLookUp)?.AsDouble();

            if(!dimension.HasValue) return 0;

            return dimension.Value.ConvertToMM();
        }
    }
}
