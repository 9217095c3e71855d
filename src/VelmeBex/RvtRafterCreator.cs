/*
 * Places structural framing rafter instances into a Revit document for a building described by a
 * VelmeBexDataModel. CreateRafters finds the main and end rafter family types and reads their
 * section depth and width in millimetres. It computes the purlin packing and writes it back to the
 * model, then passes these values with the knee and apex elevations to a RafterVertixCalculator,
 * which returns the rafter line tuples. The tuples are stored in VerticalBeamLocation, returned
 * through the out parameter and read by placement helpers chosen by gable or mono roof and by
 * single or double rafter mode. End rafters take the first and last one or two tuples, and main
 * rafters take the ones between.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelmeBex
{
    /// <summary>
    /// Each instance is set up by the constructor, and its rafters are computed and placed by one
    /// CreateRafters call. The family symbols and C-channel flags that the helpers read are set
    /// only inside that call.
    /// </summary>
    class RvtRafterCreator
    {
        public Document _doc { get; set; }
        public VelmeBexDataModel _velmeBexDataModel { get; set; }
        /// <summary>
        /// Set to true in CreateRafters when the rafter type has no "b" parameter. When true, the
        /// helpers rotate the second rafter of each pair by π and bottom-justify it instead of
        /// top-justifying it.
        /// </summary>
        bool IsMainRafter_C_Channel, IsEndRafter_C_Channel;
        FamilySymbol MainRafterFamilysymbol, EndRafterFamilysymbol;
        List<Tuple<XYZ, XYZ, double, double>> VerticalColumnLocation = new List<Tuple<XYZ, XYZ, double, double>>();
        List<Tuple<XYZ, XYZ, string>> VerticalGridLines = new List<Tuple<XYZ, XYZ, string>>();
        /// <summary>
        /// Empty until CreateRafters replaces it with the calculator's output, so the placement
        /// helpers give correct results only after that assignment.
        /// </summary>
        List<Tuple<Line, Line, double, double>> VerticalBeamLocation = new List<Tuple<Line, Line, double, double>>();
        (Level, Level, Level, Level) _levels;
        /// <summary>
        /// Number of tuples at each end of VerticalBeamLocation that belong to end rafters: 1 when
        /// the end portal uses single rafters and 2 when it uses double rafters.
        /// </summary>
        int EndRafterLines => _velmeBexDataModel.EndPortal.IsSingleRafter ? 1 : 2;
        /// <summary>
        /// Recomputed from VerticalBeamLocation on every access. With 10 tuples and double end
        /// rafters it skips 2 and takes 10 − 4 = 6, giving indices 2 to 7.
        /// </summary>
        List<Tuple<Line, Line, double, double>> MainRafterLines => VerticalBeamLocation.Skip(EndRafterLines).Take(VerticalBeamLocation.Count - 2 * EndRafterLines).ToList();
        /// <summary>
        /// Stores the caller's list and tuple references as they are; the lists are not copied. Of
        /// the levels, Item1 is read as the apex elevation and Item2 as the knee elevation.
        /// </summary>
        public RvtRafterCreator(Document doc, VelmeBexDataModel velmeBexDataModel, List<Tuple<XYZ, XYZ, double, double>> verticalColumnLocation, List<Tuple<XYZ, XYZ, string>> verticalGridLines, (Level, Level, Level, Level) _Levels)
        {
            _doc = doc;
            _velmeBexDataModel = velmeBexDataModel;
            VerticalColumnLocation = verticalColumnLocation;
            VerticalGridLines = verticalGridLines;
            _levels = _Levels;
        }
        public void CreateRafters(out List<Tuple<Line, Line, double, double>> BeamsLocation)
        {
            string WallType = _velmeBexDataModel.ArchiticturalInfo.WallCladdingType;
            double Wall_Thickness = (new FilteredElementCollector(_doc).OfClass(typeof(WallType)).Where(x => x.Name == WallType).FirstOrDefault() as WallType)?.Width.ConvertToMM() ?? 0;

            double PanelOffset = _velmeBexDataModel.ArchiticturalInfo.VerminGap;
            double OverhangToFarContinued = _velmeBexDataModel.ArchiticturalInfo.OverhangToBack;
            double OverhangToNearContinued = _velmeBexDataModel.ArchiticturalInfo.OverhangToFront;
            IsMainRafter_C_Channel = false;
            IsEndRafter_C_Channel = false;
            // One collector of all family types, reused for the main rafter, end rafter and purlin
            // lookups.
            IEnumerable<FamilySymbol> allFamilySymbols = new FilteredElementCollector(_doc).
                                                OfClass(typeof(FamilySymbol)).
                                                WhereElementIsElementType().Cast<FamilySymbol>();
            // Either symbol may come back null. Each null is handled below: the size lookups yield
            // 0 and the placement for that rafter kind is skipped.
            MainRafterFamilysymbol = allFamilySymbols.GetFamilySymbol(_velmeBexDataModel.MainPortal.RafterFamily, _velmeBexDataModel.MainPortal.RafterType);
            EndRafterFamilysymbol = allFamilySymbols.GetFamilySymbol(_velmeBexDataModel.EndPortal.RafterFamily, _velmeBexDataModel.EndPortal.RafterType);
            
            // The section depth "d" is stored in Revit internal units and converted to
            // millimetres. It is 0 when the type or the parameter is missing.
            double mainRafterHeight = MainRafterFamilysymbol != null ? UnitUtils.ConvertFromInternalUnits(MainRafterFamilysymbol?.LookupParameter("d")?.AsDouble() ?? 0, UnitTypeId.Millimeters) : 0;
            double mainRafterWidth;
            // A type that exposes "b" is read as having that width. Otherwise the width comes from
            // "bf" and the rafter is flagged as a C-channel. A null symbol also falls into the
            // else branch, which gives width 0 with the flag set.
            if (MainRafterFamilysymbol?.LookupParameter("b") != null)
            {
                mainRafterWidth = UnitUtils.ConvertFromInternalUnits(MainRafterFamilysymbol?.LookupParameter("b")?.AsDouble() ?? 0, UnitTypeId.Millimeters);
            }
            else
            {
                mainRafterWidth = UnitUtils.ConvertFromInternalUnits(MainRafterFamilysymbol?.LookupParameter("bf")?.AsDouble() ?? 0, UnitTypeId.Millimeters);
                IsMainRafter_C_Channel = true;
            }

            // Same depth and width rules as the main rafter, applied to the end portal's rafter
            // type.
            double endRafterHeight = EndRafterFamilysymbol != null ? UnitUtils.ConvertFromInternalUnits(EndRafterFamilysymbol?.LookupParameter("d")?.AsDouble() ?? 0, UnitTypeId.Millimeters) : 0 ;
            double endRafterWidth;
            if (EndRafterFamilysymbol?.LookupParameter("b") != null)
            {
                endRafterWidth = UnitUtils.ConvertFromInternalUnits(EndRafterFamilysymbol.LookupParameter("b")?.AsDouble() ?? 0, UnitTypeId.Millimeters);
            }
            else
            {
                endRafterWidth = UnitUtils.ConvertFromInternalUnits(EndRafterFamilysymbol?.LookupParameter("bf")?.AsDouble() ?? 0, UnitTypeId.Millimeters);
                IsEndRafter_C_Channel = true;
            }

            double rafterPacking = _velmeBexDataModel.ArchiticturalInfo.RafterPacking;

            // The purlin type is the first family type whose family name and type name both match
            // the model's purlin settings.
            FamilySymbol purlinType = allFamilySymbols.
                                      Where(o => o.FamilyName == _velmeBexDataModel.Purlins.PurlinFamilyName && o.Name == _velmeBexDataModel.Purlins.PurlinFamilyType).
                                      FirstOrDefault();

            // Packing is the purlin depth projected vertically through the roof pitch. For
            // example, d = 200 mm at a 10° pitch gives 200 / cos(10°) ≈ 203.1 mm. Packing is 0
            // when no purlin type is found or when IsBetRafters is set.
            if (purlinType != null && !_velmeBexDataModel.Purlins.IsBetRafters)
            {
                rafterPacking = UnitUtils.ConvertFromInternalUnits(purlinType.LookupParameter("d")?.AsDouble() ?? 0, UnitTypeId.Millimeters) / Math.Cos(_velmeBexDataModel.ArchiticturalInfo.RoofPitch * Math.PI / 180);
            }
            else
            {
                rafterPacking = 0;
            }
            // Written back to the model so that later readers of ArchiticturalInfo see the packing
            // computed here.
            _velmeBexDataModel.ArchiticturalInfo.RafterPacking = rafterPacking;

            double kneeElevation, apexElevation;

            // Both elevations are converted with ConvertToMM so they share the millimetre basis of
            // the section sizes passed alongside them.
            kneeElevation = _levels.Item2.Elevation.ConvertToMM();
            apexElevation = _levels.Item1.Elevation.ConvertToMM();

            var rafterVertixCalculator = new VelmeBex.BuildingVerticesCalculator.RafterVertixCalculator(_velmeBexDataModel,
                                                                                                         VerticalGridLines,
                                                                                                         VerticalColumnLocation,
                                                                                                         mainRafterHeight,
                                                                                                         mainRafterWidth,
                                                                                                         endRafterHeight,
                                                                                                         endRafterWidth,
                                                                                                         kneeElevation,
                                                                                                         apexElevation);

            // The calculator's output replaces the field. MainRafterLines and the end-rafter index
            // choices below all index into this list.
            VerticalBeamLocation = rafterVertixCalculator.GetRafterLines();
            // The out parameter refers to the same list object as the field, so any change a
            // caller makes to it is also seen here.
            BeamsLocation = VerticalBeamLocation;

            // Gable helpers place both lines (Item1 and Item2) of each tuple they use, while mono
            // helpers place only Item1.
            if (_velmeBexDataModel.ArchiticturalInfo.IsGable)
            {
                // When the main rafter type was not found, no main rafters are placed, but the end
                // rafters are still handled below.
                if (MainRafterFamilysymbol != null)
                {
                    // Revit requires a family symbol to be active before instances of it can be
                    // created. Regenerate brings the document up to date after activation.
                    if (!MainRafterFamilysymbol.IsActive)
                    {
                        MainRafterFamilysymbol.Activate();
                        _doc.Regenerate();
                    }
                    if (_velmeBexDataModel.MainPortal.IsSingleRafter)
                    {
                        CreateGableMainRafterInSingleMode();
                    }
                    else
                    {
                        CreateGableMainRafterInDoubleMode();
                    }
                }
                if (EndRafterFamilysymbol != null)
                {
                    if (!EndRafterFamilysymbol.IsActive)
                    {
                        EndRafterFamilysymbol.Activate();
                        _doc.Regenerate();
                    }
                    if (_velmeBexDataModel.EndPortal.IsSingleRafter)
                    {
                        CreateGableEndRafterInSingleMode();
                    }
                    else
                    {
                        CreateGableEndRafterInDoubleMode();
                    }
                }
            }
            else
            {
                // Same activation and mode dispatch as the gable branch, but routed to the
                // mono-roof helpers.
                if (MainRafterFamilysymbol != null)
                {
                    if (!MainRafterFamilysymbol.IsActive)
                    {
                        MainRafterFamilysymbol.Activate();
                        _doc.Regenerate();
                    }
                    if (_velmeBexDataModel.MainPortal.IsSingleRafter)
                    {
                        CreateMonoMainRafterInSingleMode();
                    }
                    else
                    {
                        CreateMonoMainRafterInDoubleMode();
                    }
                }
                if (EndRafterFamilysymbol != null)
                {
                    if (!EndRafterFamilysymbol.IsActive)
                    {
                        EndRafterFamilysymbol.Activate();
                        _doc.Regenerate();
                    }
                    if (_velmeBexDataModel.EndPortal.IsSingleRafter)
                    {
                        CreateMonoEndRafterInSingleMode();
                    }
                    else
                    {
                        CreateMonoEndRafterInDoubleMode();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first tuple for one end and the last tuple for the other. Only the last tuple's
        /// lines receive the C-channel rotation and justification, which makes the two ends face
        /// opposite ways.
        /// </summary>
        private void CreateGableEndRafterInSingleMode()
        {
            Autodesk.Revit.DB.Structure.ZJustification zj = this.IsEndRafter_C_Channel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
            double rotate = this.IsEndRafter_C_Channel ? Math.PI : 0;
            VerticalBeamLocation.FirstOrDefault().Item1.ConvertToFeet().
                CreateFamilyInstance(_doc, EndRafterFamilysymbol, null,
                0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

            VerticalBeamLocation.FirstOrDefault().Item2.ConvertToFeet().
                CreateFamilyInstance(_doc, EndRafterFamilysymbol, null,
                0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

            VerticalBeamLocation.LastOrDefault().Item1.ConvertToFeet().
                CreateFamilyInstance(_doc, EndRafterFamilysymbol, null,
                rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);

            VerticalBeamLocation.LastOrDefault().Item2.ConvertToFeet().
                CreateFamilyInstance(_doc, EndRafterFamilysymbol, null,
                rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);
        }

        /// <summary>
        /// Flattens every main-rafter tuple into its two lines. All of them are placed with no
        /// rotation and top justification, because a single rafter has no partner to mirror.
        /// </summary>
        private void CreateGableMainRafterInSingleMode()
        {
            List<Line> LineList = new List<Line>();
            MainRafterLines.ForEach(t =>
            {
                LineList.AddRange(new List<Line> { t.Item1, t.Item2 });
            });

            LineList.ConvertToFeet().CreateFamilyInstances(_doc, MainRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);
        }

        /// <summary>
        /// The loop acts only at i = 0 and i = Count − 2, placing tuples (0, 1) and (Count − 2,
        /// Count − 1). For example, 10 tuples give 0, 1, 8 and 9. In each pair the second tuple is
        /// rotated and justified by the C-channel rule.
        /// </summary>
        private void CreateGableEndRafterInDoubleMode()
        {
            Autodesk.Revit.DB.Structure.ZJustification zj = this.IsEndRafter_C_Channel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
            double rotate = this.IsEndRafter_C_Channel ? Math.PI : 0;
            for (int i = 0; i < VerticalBeamLocation.Count; i++)
            {
                if (i == 0 || i == VerticalBeamLocation.Count - 2)
                {
                    VerticalBeamLocation.ElementAt(i).Item1.ConvertToFeet().
                        CreateFamilyInstance(_doc, EndRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

                    VerticalBeamLocation.ElementAt(i).Item2.ConvertToFeet().
                        CreateFamilyInstance(_doc, EndRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

                    VerticalBeamLocation.ElementAt(i + 1).Item1.ConvertToFeet().
                        CreateFamilyInstance(_doc, EndRafterFamilysymbol, null, rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);

                    VerticalBeamLocation.ElementAt(i + 1).Item2.ConvertToFeet().
                        CreateFamilyInstance(_doc, EndRafterFamilysymbol, null, rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);
                }
            }
        }

        /// <summary>
        /// Walks the main-rafter tuples two at a time, treating (i, i + 1) as a back-to-back pair,
        /// so it reads the list as consecutive pairs. For example, 6 tuples give the pairs (0, 1),
        /// (2, 3) and (4, 5). The second member of each pair is mirrored when the section is a
        /// C-channel.
        /// </summary>
        private void CreateGableMainRafterInDoubleMode()
        {
            Autodesk.Revit.DB.Structure.ZJustification zj = this.IsMainRafter_C_Channel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
            double rotate = this.IsMainRafter_C_Channel ? Math.PI : 0;

            List<Tuple<Line, Line, double, double>> tupleLineList = MainRafterLines;
            for (int i = 0; i < tupleLineList.Count; i += 2)
            {
                tupleLineList.ElementAt(i).Item1.ConvertToFeet().
                 CreateFamilyInstance(_doc, MainRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

                tupleLineList.ElementAt(i).Item2.ConvertToFeet().
                CreateFamilyInstance(_doc, MainRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

                tupleLineList.ElementAt(i + 1).Item1.ConvertToFeet().
                CreateFamilyInstance(_doc, MainRafterFamilysymbol, null, rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);

                tupleLineList.ElementAt(i + 1).Item2.ConvertToFeet().
                CreateFamilyInstance(_doc, MainRafterFamilysymbol, null, rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);
            }
        }

        #region MonoRoof
        private void CreateRafterInMonoRoof()
        {
            if (_velmeBexDataModel.MainPortal.IsSingleRafter)
            {
                CreateMonoMainRafterInSingleMode();
            }
            else
            {
                CreateMonoMainRafterInDoubleMode();
            }

            if (_velmeBexDataModel.EndPortal.IsSingleRafter)
            {
                CreateMonoEndRafterInSingleMode();
            }
            else
            {
                CreateMonoEndRafterInDoubleMode();
            }
        }

        /// <summary>
        /// Mono counterpart of the gable single-mode end placement. It uses only Item1 of the first
        /// and last tuples, and the last tuple receives the C-channel rotation and justification.
        /// </summary>
        private void CreateMonoEndRafterInSingleMode()
        {
            Autodesk.Revit.DB.Structure.ZJustification zj = this.IsEndRafter_C_Channel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
            double rotate = this.IsEndRafter_C_Channel ? Math.PI : 0;
            VerticalBeamLocation.FirstOrDefault().Item1.ConvertToFeet().
                CreateFamilyInstance(_doc, EndRafterFamilysymbol, null,
                0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

            VerticalBeamLocation.LastOrDefault().Item1.ConvertToFeet().
                CreateFamilyInstance(_doc, EndRafterFamilysymbol, null,
                rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);
        }


        /// <summary>
        /// Places Item1 of every main-rafter tuple with no rotation and top justification.
        /// </summary>
        private void CreateMonoMainRafterInSingleMode()
        {
            MainRafterLines.Select(t => t.Item1).ToList().ConvertToFeet().
                CreateFamilyInstances(_doc, MainRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);
        }

        /// <summary>
        /// Selects the same indices as the gable double-mode version: tuples 0 and 1, then Count −
        /// 2 and Count − 1. It places only Item1 of each, applying the C-channel rotation and
        /// justification to the second of each pair.
        /// </summary>
        private void CreateMonoEndRafterInDoubleMode()
        {
            Autodesk.Revit.DB.Structure.ZJustification zj = this.IsEndRafter_C_Channel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
            double rotate = this.IsEndRafter_C_Channel ? Math.PI : 0;
            for (int i = 0; i < VerticalBeamLocation.Count; i++)
            {
                if (i == 0 || i == VerticalBeamLocation.Count - 2)
                {
                    VerticalBeamLocation.ElementAt(i).Item1.ConvertToFeet().
                        CreateFamilyInstance(_doc, EndRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

                    VerticalBeamLocation.ElementAt(i + 1).Item1.ConvertToFeet().
                        CreateFamilyInstance(_doc, EndRafterFamilysymbol, null, rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);
                }
            }
        }

        /// <summary>
        /// Pairs the main-rafter tuples as (i, i + 1) with a step of 2, exactly as in gable double
        /// mode, but places only Item1 of each tuple.
        /// </summary>
        private void CreateMonoMainRafterInDoubleMode()
        {
            Autodesk.Revit.DB.Structure.ZJustification zj = this.IsMainRafter_C_Channel ? Autodesk.Revit.DB.Structure.ZJustification.Bottom : Autodesk.Revit.DB.Structure.ZJustification.Top;
            double rotate = this.IsMainRafter_C_Channel ? Math.PI : 0;

            List<Tuple<Line, Line, double, double>> tupleLineList = MainRafterLines;
            for (int i = 0; i < tupleLineList.Count; i += 2)
            {
                tupleLineList.ElementAt(i).Item1.ConvertToFeet().
                CreateFamilyInstance(_doc, MainRafterFamilysymbol, null, 0, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, Autodesk.Revit.DB.Structure.ZJustification.Top);

                tupleLineList.ElementAt(i + 1).Item1.ConvertToFeet().
                CreateFamilyInstance(_doc, MainRafterFamilysymbol, null, rotate, Autodesk.Revit.DB.Structure.StructuralInstanceUsage.Girder, 0, 0, zj);
            }
        }
        #endregion MonoRoof
    }
}
