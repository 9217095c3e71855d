/*
 * Moves the structural-frame settings between the window's controls and a VelmeBexDataModel in
 * both directions, and keeps dependent controls enabled or disabled as options change.
 * GetVelmeBexDataModel reads every section of the form into a new model. ApplyVelmeBexDataModel
 * writes a model back into the controls. TryRestoreFromTrackingSnapshot feeds Apply with a model
 * deserialized from the snapshot stored for the current document. Both directions convert lengths
 * through the same display format, so text written by Apply can be read back by Get, and grids and
 * openings are cloned on every crossing so the window and the model never share those objects.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelmeBex
{
    /// <summary>
    /// Interaction logic for Ui.xaml
    /// </summary>
    public partial class Ui : Window
    {
        /// <summary>
        /// Builds a fresh model from the current control state. Each length box goes through
        /// TryParseLength, and a box whose text does not parse leaves that property at whatever
        /// value the new model already holds instead of failing the whole read. Every
        /// IsChecked.Value call throws InvalidOperationException if that control's IsChecked is
        /// null.
        /// </summary>
        public VelmeBexDataModel GetVelmeBexDataModel()
        {
            var model = new VelmeBexDataModel();

            // ProjectInfo
            model.ProjectInfo.ProjectName = Project_Name.Text;
            // Text fields are copied as typed, with no trimming or validation, so blank text
            // becomes an empty string in the model.
            model.ProjectInfo.ProjectNumber = Project_Number.Text;
            model.ProjectInfo.ProjectAddress = Project_Address.Text;
            model.ProjectInfo.CustomerName = Costumer_Name.Text;
            model.ProjectInfo.ProjectType = Project_Type.Text;

            // ArchiticturalInfo
            model.ArchiticturalInfo.WallCladdingType = Wall_CladdingCmbox.Text;
            model.ArchiticturalInfo.SlabEdgeType = SlabEdge_TypeCmbox.Text;
            model.ArchiticturalInfo.SlabType = Slab_TypeCmbox.Text;
            model.ArchiticturalInfo.GutterType = Gutter_TypeCmbox.Text;
            model.ArchiticturalInfo.RoofCladdingType = Roof_CladdingCmbox.Text;
            model.ArchiticturalInfo.SkyLightType = Skylight_TypeCmbox.Text;
            // Only the back radio is read; the front radio is its complement, and
            // ApplyVelmeBexDataModel sets both from this one flag.
            model.ArchiticturalInfo.IsGable = Main_Roof_BackRdo.IsChecked.Value;
            if (TryParseLength(Origin_Offest_Grid_X.Text, out var offsetX)) model.ArchiticturalInfo.OffsetX = offsetX;
            if (TryParseLength(Origin_Offest_Grid_Y.Text, out var offsetY)) model.ArchiticturalInfo.OffsetY = offsetY;
            if (TryParseLength(Origin_Offest_Grid_Z.Text, out var offsetZ)) model.ArchiticturalInfo.OffsetZ = offsetZ;
            if (TryParseLength(Grid_Mark_Offset.Text, out var gridMarkOffset)) model.ArchiticturalInfo.GridMarkOffset = gridMarkOffset;
            if (TryParseLength(Knee_Height.Text, out var kneeHeight)) model.ArchiticturalInfo.KneeHeight = kneeHeight;
            // Roof pitch is a plain number, not a length, so it bypasses the length format and is
            // parsed in the current culture, matching FormatNumber on the way back.
            if (double.TryParse(Roof_Pitch.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out var roofPitch)) model.ArchiticturalInfo.RoofPitch = roofPitch;
            if (TryParseLength(Overhang_Front.Text, out var overhangFront)) model.ArchiticturalInfo.OverhangToFront = overhangFront;
            if (TryParseLength(Overhang_Back.Text, out var overhangBack)) model.ArchiticturalInfo.OverhangToBack = overhangBack;
            if (TryParseLength(Vermin_Gap.Text, out var verminGap)) model.ArchiticturalInfo.VerminGap = verminGap;
            if (TryParseLength(End_Wall_Packing.Text, out var endWallPacking)) model.ArchiticturalInfo.EndWallPacking = endWallPacking;
            if (TryParseLength(Side_Wall_Packing.Text, out var sideWallPacking)) model.ArchiticturalInfo.SideWallPacking = sideWallPacking;
            if (TryParseLength(GroundLeveltxtBox.Text, out var groundLevel)) model.ArchiticturalInfo.GroundLevel = groundLevel;
            if (TryParseLength(RafterPackingtxtBox.Text, out var rafterPacking)) model.ArchiticturalInfo.RafterPacking = rafterPacking;

            //MainPortal
            model.MainPortal.ColumnFamily = Main_Column_Family.Text;
            model.MainPortal.ColumnType = Main_Column_Type.Text;
            model.MainPortal.RafterFamily = Main_Rafter_Family.Text;
            model.MainPortal.RafterType = Main_Rafter_Type.Text;
            model.MainPortal.IsSingleColumn = SingleMainColumnRdo.IsChecked.Value;
            model.MainPortal.IsSingleRafter = SingleMainRafterRdo.IsChecked.Value;

            //EndPortal
            model.EndPortal.ColumnFamily = End_Column_Family.Text;
            model.EndPortal.ColumnType = End_Column_Type.Text;
            model.EndPortal.RafterFamily = End_Rafter_Family.Text;
            model.EndPortal.RafterType = End_Rafter_Type.Text;
            model.EndPortal.IsSingleColumn = SingleEndColumnRdo.IsChecked.Value;
            model.EndPortal.IsSingleRafter = SingleEndRafterRdo.IsChecked.Value;


            //Connections
            model.Connections.ApexPlateFamilyName = Apex_plate_Family.Text;
            model.Connections.BasePlateFamilyName = Base_Plate_Family.Text;
            model.Connections.KneePlateFamilyName = Knee_Plate_Family.Text;
            model.Connections.IsRafterToKneeCorner = Rafter_To_Knee_Corner.IsChecked.Value;
            model.Connections.IsUsingColumnNestedConnections = UseColumnNestedConnectionsChkBox.IsChecked.Value;
            model.Connections.IsUsingRafterNestedConnections = UseRafterNestedConnectionsChkBox.IsChecked.Value;
            model.Connections.IsApexConnectionPerEachFamily = IsApexConnectionPerEachFamilies.IsChecked.Value;
            model.Connections.IsKneeConnectionPerEachFamily = IsKneeConnectionPerEachFamilies.IsChecked.Value;
            model.Connections.IsBasePlateConnectionPerEachFamily = IsBaseConnectionPerEachFamilies.IsChecked.Value;
            // The control names end in R_C and R_R: the first feeds column-to-rafter spacing and
            // the second rafter-to-rafter spacing.
            if (TryParseLength(Member_SpacingR_C.Text, out var memberSpacingColumn)) model.Connections.ColumnToRafterMemberSpacing = memberSpacingColumn;
            if (TryParseLength(Member_SpacingR_R.Text, out var memberSpacingRafter)) model.Connections.RafterToRafterMemberSpacing = memberSpacingRafter;

            //Purlins
            model.Purlins.EndConnectionFamily = Purlins_End_Connection_Family.Text;
            model.Purlins.PurlinBlockingFamilyName = Purlin_Blocking_Family.Text;
            model.Purlins.PurlinBlockingFamilyType = Purlin_Blocking_Type.Text;
            model.Purlins.PurlinFamilyName = Purlin_Family.Text;
            model.Purlins.PurlinFamilyType = Purlin_Type.Text;
            model.Purlins.IsBlockingExist = Purlin_Blocking.IsChecked.Value;
            model.Purlins.IsSameAsPurlins = Purlin_Blocking_As_Purlin.IsChecked.Value;
            model.Purlins.IsBetRafters = Between_Rafters.IsChecked.Value;
            model.Purlins.EdgePurlinSameAsPurlin = EdgePurlinSameAsPurlin.IsChecked.Value;
            model.Purlins.IsLowerFace = LowerFaceChkBox.IsChecked.Value;
            model.Purlins.EdgePurlinFamilyName = Edge_Purlin_Family.Text;
            model.Purlins.EdgePurlinFamilyType = Edge_Purlin_Type.Text;
            if (TryParseLength(Apex_Spacing.Text, out var apexSpacing)) model.Purlins.ApexSpacing = apexSpacing;
            if (TryParseLength(Bottom_Purlin_Spacing.Text, out var bottomPurlinSpacing)) model.Purlins.BottomSpacing = bottomPurlinSpacing;
            if (TryParseLength(Purlin_Blocking_Spacing.Text, out var purlinBlockingSpacing)) model.Purlins.PurlinBlockingSpacing = purlinBlockingSpacing;
            // The end-gap box feeds the property named PurlinEndGap_Lap; the same field pattern is
            // used for girts below.
            if (TryParseLength(Purlin_End_Gap.Text, out var purlinEndGap)) model.Purlins.PurlinEndGap_Lap = purlinEndGap;
            if (TryParseLength(Purlins_Spacing.Text, out var purlinSpacing)) model.Purlins.PurlinSpacing = purlinSpacing;
            if (TryParseLength(Top_Purlin_Spacing.Text, out var topPurlinSpacing)) model.Purlins.TopSpacing = topPurlinSpacing;

            //Girts
            model.Girts.EndConnectionFamily = Girts_End_Connection_Family.Text;
            model.Girts.GirtBlockingFamilyName = Girt_Blocking_Family.Text;
            model.Girts.GirtBlockingFamilyType = Girt_Blocking_Type.Text;
            model.Girts.GirtFamilyName = Girt_Family.Text;
            model.Girts.GirtFamilyType = Girt_Type.Text;
            model.Girts.IsBlockingExist = Girt_Blocking.IsChecked.Value;
            model.Girts.IsSameAsGirts = Girt_Blocking_As_Girt.IsChecked.Value;
            model.Girts.IsBetColumns = Between_Columns.IsChecked.Value;
            model.Girts.IsOverEnd = OverEndChkBox.IsChecked.Value;
            model.Girts.IsOverSide = OverSideChkBox.IsChecked.Value;
            model.Girts.IsPrecise = Girt_Spacing_Precise.IsChecked.Value;
            // Bottom1_Girt_Spacing is stored as Girt1_2_Spacing, separate from the bottom spacing
            // read on the next line.
            if (TryParseLength(Bottom1_Girt_Spacing.Text, out var girt1_2Spacing)) model.Girts.Girt1_2_Spacing = girt1_2Spacing;
            if (TryParseLength(Bottom_Girt_Spacing.Text, out var bottomGirtSpacing)) model.Girts.BottomSpacing = bottomGirtSpacing;
            if (TryParseLength(Girt_Blocking_Spacing.Text, out var girtBlockingSpacing)) model.Girts.GirtBlockingSpacing = girtBlockingSpacing;
            if (TryParseLength(Girt_End_Gap.Text, out var girtEndGap)) model.Girts.GirtEndGap_Lap = girtEndGap;
            if (TryParseLength(Girt_Spacing.Text, out var girtSpacing)) model.Girts.GirtSpacing = girtSpacing;
            if (TryParseLength(Top_Girt_Spacing.Text, out var topGirtSpacing)) model.Girts.TopSpacing = topGirtSpacing;

            //WindPost
            model.WindPost.PostFamilyName = Wind_Post_Family.Text;
            model.WindPost.PostFamilyType = Wind_Post_Type.Text;
            model.WindPost.IsSingleWindPost = SingleWindPostRdo.IsChecked.Value;
            model.WindPost.IsToEndGrids = WindPostToEndGrids.IsChecked.Value;
            model.WindPost.BasePlateFamilyName = Wind_post_Base_Plate_Family.Text;

            //Grids
            model.XGrids = new ObservableCollection<CB_Grid>(
                    XGrids.Select(CloneGrid));

            model.YGrids = new ObservableCollection<CB_Grid>(
                YGrids.Select(CloneGrid));

            // Openings are cloned the same way, including their custom opening type, so the model
            // owns independent copies.
            model.OpeningAttachment = new ObservableCollection<OpeningAttachment>(
                GridAttachments.Select(CloneOpening));

            // Bracing
            model.Bracing.BracingFamily = BracingFamilyCmbox.Text;
            model.Bracing.BracingType = BracingTypeCmbox.Text;

            return model;
        }

        /// <summary>
        /// Restores the form from the snapshot saved with the current document, if one exists. It
        /// stops quietly when there is no document, no manifest, a blank snapshot, or a snapshot
        /// that deserializes to null.
        /// </summary>
        private void TryRestoreFromTrackingSnapshot()
        {
            try
            {
                if (_doc == null)
                    return;

                // The tracking store is built around the open document and only reads the existing
                // manifest here; nothing is written back.
                var tracking = new VelmeBex.Tracking.RevitTrackingStore(_doc);
                var manifest = tracking.TryLoadExisting();
                if (string.IsNullOrWhiteSpace(manifest?.SourceSnapshot))
                    return;

                var builder = new VelmeBex.Generation.DesiredModelBuilder();
                // The snapshot string is turned back into a model by the same builder type that
                // reads desired models, so the format matches what was saved.
                var model = builder.DeserializeSnapshot(manifest.SourceSnapshot);
                if (model == null)
                    return;

                // Any exception thrown from here on is swallowed below, so a failure partway
                // through leaves the controls already set with their restored values and the rest
                // unchanged.
                ApplyVelmeBexDataModel(model);
            }
            catch
            {
                // Keep the form usable when the saved snapshot cannot be restored.
            }
        }

        /// <summary>
        /// Writes a model into the controls; the inverse of GetVelmeBexDataModel. Each null section
        /// is replaced by a default instance, so missing sections reset their controls to default
        /// values instead of throwing. Blank combo values leave the current selection untouched.
        /// </summary>
        private void ApplyVelmeBexDataModel(VelmeBexDataModel model)
        {
            // Null project info or a null field shows as an empty box rather than leaving the
            // previous text.
            Project_Name.Text = model.ProjectInfo?.ProjectName ?? string.Empty;
            Project_Number.Text = model.ProjectInfo?.ProjectNumber ?? string.Empty;
            Project_Address.Text = model.ProjectInfo?.ProjectAddress ?? string.Empty;
            Costumer_Name.Text = model.ProjectInfo?.CustomerName ?? string.Empty;
            Project_Type.Text = model.ProjectInfo?.ProjectType ?? string.Empty;

            var arch = model.ArchiticturalInfo ?? new ArchiticturalInfo();
            SetComboText(Wall_CladdingCmbox, arch.WallCladdingType);
            SetComboText(SlabEdge_TypeCmbox, arch.SlabEdgeType);
            SetComboText(Slab_TypeCmbox, arch.SlabType);
            SetComboText(Gutter_TypeCmbox, arch.GutterType);
            SetComboText(Roof_CladdingCmbox, arch.RoofCladdingType);
            SetComboText(Skylight_TypeCmbox, arch.SkyLightType);
            // Both radios of each pair are set explicitly; clearing one radio does not check its
            // partner, so setting only one side could leave neither selected.
            Main_Roof_BackRdo.IsChecked = arch.IsGable;
            Main_Roof_FrontRdo.IsChecked = !arch.IsGable;
            // Lengths are rendered through the same display format TryParseLength uses, so a value
            // survives a round trip through the form.
            Origin_Offest_Grid_X.Text = FormatLength(arch.OffsetX);
            Origin_Offest_Grid_Y.Text = FormatLength(arch.OffsetY);
            Origin_Offest_Grid_Z.Text = FormatLength(arch.OffsetZ);
            Grid_Mark_Offset.Text = FormatLength(arch.GridMarkOffset);
            Knee_Height.Text = FormatLength(arch.KneeHeight);
            Roof_Pitch.Text = FormatNumber(arch.RoofPitch);
            Overhang_Front.Text = FormatLength(arch.OverhangToFront);
            Overhang_Back.Text = FormatLength(arch.OverhangToBack);
            Vermin_Gap.Text = FormatLength(arch.VerminGap);
            End_Wall_Packing.Text = FormatLength(arch.EndWallPacking);
            Side_Wall_Packing.Text = FormatLength(arch.SideWallPacking);
            GroundLeveltxtBox.Text = FormatLength(arch.GroundLevel);
            RafterPackingtxtBox.Text = FormatLength(arch.RafterPacking);
            // Cladding thicknesses are stored as text and only overwrite the box when non-blank; a
            // blank saved value keeps whatever the box already shows.
            if (!string.IsNullOrWhiteSpace(arch.WallCladdingThick)) Wall_Cladding_Thickness.Text = arch.WallCladdingThick;
            if (!string.IsNullOrWhiteSpace(arch.RoofCladdingThick)) Roof_Cladding_Thickness.Text = arch.RoofCladdingThick;

            var mainPortal = model.MainPortal ?? new Portal();
            // Family is applied before type for each member, so any repopulation of a type list
            // triggered by a family change happens before the saved type is selected.
            SetComboText(Main_Column_Family, mainPortal.ColumnFamily);
            SetComboText(Main_Column_Type, mainPortal.ColumnType);
            SetComboText(Main_Rafter_Family, mainPortal.RafterFamily);
            SetComboText(Main_Rafter_Type, mainPortal.RafterType);
            SingleMainColumnRdo.IsChecked = mainPortal.IsSingleColumn;
            doubleMainColumnRdo.IsChecked = !mainPortal.IsSingleColumn;
            SingleMainRafterRdo.IsChecked = mainPortal.IsSingleRafter;
            doubleMainRafterRdo.IsChecked = !mainPortal.IsSingleRafter;

            var endPortal = model.EndPortal ?? new Portal();
            SetComboText(End_Column_Family, endPortal.ColumnFamily);
            SetComboText(End_Column_Type, endPortal.ColumnType);
            SetComboText(End_Rafter_Family, endPortal.RafterFamily);
            SetComboText(End_Rafter_Type, endPortal.RafterType);
            SingleEndColumnRdo.IsChecked = endPortal.IsSingleColumn;
            doubleEndColumnRdo.IsChecked = !endPortal.IsSingleColumn;
            SingleEndRafterRdo.IsChecked = endPortal.IsSingleRafter;
            doubleEndRafterRdo.IsChecked = !endPortal.IsSingleRafter;

            var connections = model.Connections ?? new Connections();
            SetComboText(Apex_plate_Family, connections.ApexPlateFamilyName);
            SetComboText(Base_Plate_Family, connections.BasePlateFamilyName);
            SetComboText(Knee_Plate_Family, connections.KneePlateFamilyName);
            Rafter_To_Knee_Corner.IsChecked = connections.IsRafterToKneeCorner;
            Column_To_Knee_Corner.IsChecked = !connections.IsRafterToKneeCorner;
            UseColumnNestedConnectionsChkBox.IsChecked = connections.IsUsingColumnNestedConnections;
            UseRafterNestedConnectionsChkBox.IsChecked = connections.IsUsingRafterNestedConnections;
            IsApexConnectionPerEachFamilies.IsChecked = connections.IsApexConnectionPerEachFamily;
            IsApexConnectionPerSetOfFamilies.IsChecked = !connections.IsApexConnectionPerEachFamily;
            IsKneeConnectionPerEachFamilies.IsChecked = connections.IsKneeConnectionPerEachFamily;
            IsKneeConnectionPerSetOfFamilies.IsChecked = !connections.IsKneeConnectionPerEachFamily;
            IsBaseConnectionPerEachFamilies.IsChecked = connections.IsBasePlateConnectionPerEachFamily;
            IsBaseConnectionPerSetOfFamilies.IsChecked = !connections.IsBasePlateConnectionPerEachFamily;
            Member_SpacingR_C.Text = FormatLength(connections.ColumnToRafterMemberSpacing);
            Member_SpacingR_R.Text = FormatLength(connections.RafterToRafterMemberSpacing);

            var purlins = model.Purlins ?? new Purlins();
            SetComboText(Purlins_End_Connection_Family, purlins.EndConnectionFamily);
            // Selecting the blocking family can run Purlin_Blocking_Family_SelectionChanged, which
            // clears the blocking type list and selects its first entry; the next line then
            // restores the saved type over that default.
            SetComboText(Purlin_Blocking_Family, purlins.PurlinBlockingFamilyName);
            SetComboText(Purlin_Blocking_Type, purlins.PurlinBlockingFamilyType);
            SetComboText(Purlin_Family, purlins.PurlinFamilyName);
            SetComboText(Purlin_Type, purlins.PurlinFamilyType);
            Purlin_Blocking.IsChecked = purlins.IsBlockingExist;
            Purlin_Blocking_As_Purlin.IsChecked = purlins.IsSameAsPurlins;
            Between_Rafters.IsChecked = purlins.IsBetRafters;
            Over_Rafters.IsChecked = !purlins.IsBetRafters;
            EdgePurlinSameAsPurlin.IsChecked = purlins.EdgePurlinSameAsPurlin;
            LowerFaceChkBox.IsChecked = purlins.IsLowerFace;
            SetComboText(Edge_Purlin_Family, purlins.EdgePurlinFamilyName);
            SetComboText(Edge_Purlin_Type, purlins.EdgePurlinFamilyType);
            Apex_Spacing.Text = FormatLength(purlins.ApexSpacing);
            Bottom_Purlin_Spacing.Text = FormatLength(purlins.BottomSpacing);
            Purlin_Blocking_Spacing.Text = FormatLength(purlins.PurlinBlockingSpacing);
            Purlin_End_Gap.Text = FormatLength(purlins.PurlinEndGap_Lap);
            Purlins_Spacing.Text = FormatLength(purlins.PurlinSpacing);
            Top_Purlin_Spacing.Text = FormatLength(purlins.TopSpacing);

            var girts = model.Girts ?? new Girts();
            SetComboText(Girts_End_Connection_Family, girts.EndConnectionFamily);
            SetComboText(Girt_Blocking_Family, girts.GirtBlockingFamilyName);
            SetComboText(Girt_Blocking_Type, girts.GirtBlockingFamilyType);
            SetComboText(Girt_Family, girts.GirtFamilyName);
            SetComboText(Girt_Type, girts.GirtFamilyType);
            Girt_Blocking.IsChecked = girts.IsBlockingExist;
            Girt_Blocking_As_Girt.IsChecked = girts.IsSameAsGirts;
            Between_Columns.IsChecked = girts.IsBetColumns;
            Over_Columns.IsChecked = !girts.IsBetColumns;
            OverEndChkBox.IsChecked = girts.IsOverEnd;
            OverSideChkBox.IsChecked = girts.IsOverSide;
            Girt_Spacing_Precise.IsChecked = girts.IsPrecise;
            // Equal spacing is the complement of precise spacing, so exactly one of the two radios
            // ends up checked.
            Girt_Spacing_Equal.IsChecked = !girts.IsPrecise;
            Bottom1_Girt_Spacing.Text = FormatLength(girts.Girt1_2_Spacing);
            Bottom_Girt_Spacing.Text = FormatLength(girts.BottomSpacing);
            Girt_Blocking_Spacing.Text = FormatLength(girts.GirtBlockingSpacing);
            Girt_End_Gap.Text = FormatLength(girts.GirtEndGap_Lap);
            Girt_Spacing.Text = FormatLength(girts.GirtSpacing);
            Top_Girt_Spacing.Text = FormatLength(girts.TopSpacing);

            var windPost = model.WindPost ?? new WindPost();
            SetComboText(Wind_Post_Family, windPost.PostFamilyName);
            SetComboText(Wind_Post_Type, windPost.PostFamilyType);
            SingleWindPostRdo.IsChecked = windPost.IsSingleWindPost;
            doubleWindPostRdo.IsChecked = !windPost.IsSingleWindPost;
            WindPostToEndGrids.IsChecked = windPost.IsToEndGrids;
            WindPostToAllGrids.IsChecked = !windPost.IsToEndGrids;
            SetComboText(Wind_post_Base_Plate_Family, windPost.BasePlateFamilyName);

            // Bracing has no default instance, so the null-conditional passes null and
            // SetComboText leaves both bracing boxes unchanged.
            SetComboText(BracingFamilyCmbox, model.Bracing?.BracingFamily);
            SetComboText(BracingTypeCmbox, model.Bracing?.BracingType);

            // The existing collections are cleared and refilled rather than replaced, so the
            // window keeps the same collection instances; a null list in the model just leaves
            // them empty.
            XGrids.Clear();
            foreach (var grid in model.XGrids ?? Enumerable.Empty<CB_Grid>())
                XGrids.Add(CloneGrid(grid));

            YGrids.Clear();
            foreach (var grid in model.YGrids ?? Enumerable.Empty<CB_Grid>())
                YGrids.Add(CloneGrid(grid));

            GridAttachments.Clear();
            foreach (var opening in model.OpeningAttachment ?? Enumerable.Empty<OpeningAttachment>())
                GridAttachments.Add(CloneOpening(opening));
        }

        /// <summary>
        /// Selects the first item whose ToString matches ignoring case, so "steel" selects an item
        /// shown as "Steel". With no match the value goes into Text, which keeps a name not present
        /// in the current list. A null box or a blank value changes nothing.
        /// </summary>
        private static void SetComboText(ComboBox comboBox, string value)
        {
            if (comboBox == null || string.IsNullOrWhiteSpace(value))
                return;

            foreach (var item in comboBox.Items)
            {
                // The null-conditional lets a null item be compared safely; it never matches
                // because value is non-blank at this point.
                if (string.Equals(item?.ToString(), value, StringComparison.OrdinalIgnoreCase))
                {
                    comboBox.SelectedItem = item;
                    // Stops at the first match, so duplicate item names always resolve to the
                    // earliest one.
                    return;
                }
            }

            comboBox.Text = value;
        }

        /// <summary>
        /// Lengths are kept in millimetres in the model and shown in the window's current display
        /// format.
        /// </summary>
        private string FormatLength(double millimeters)
        {
            return LengthFormatService.Format(millimeters, _lengthDisplayFormat);
        }

        /// <summary>
        /// The out value is in millimetres whatever unit the text is written in; the result says
        /// whether parsing succeeded, and callers skip the assignment when it fails.
        /// </summary>
        private bool TryParseLength(string text, out double millimeters)
        {
            return LengthFormatService.TryParse(text, _lengthDisplayFormat, out millimeters);
        }

        /// <summary>
        /// Uses the current culture, so 1.5 is shown as "1,5" under a culture with a decimal comma,
        /// which the current-culture parse in GetVelmeBexDataModel reads back as 1.5.
        /// </summary>
        private static string FormatNumber(double value)
        {
            return value.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The Id goes through the constructor and the remaining fields are copied one by one; a
        /// property added to CB_Grid is not carried across until it is added here.
        /// </summary>
        private static CB_Grid CloneGrid(CB_Grid source)
        {
            return new CB_Grid(source.Id)
            {
                SourceId = source.SourceId,
                Spacing = source.Spacing,
                AddSkyLight = source.AddSkyLight,
                AddWallBracing = source.AddWallBracing,
                AddRoofBracing = source.AddRoofBracing
            };
        }

        /// <summary>
        /// Copies every listed field into a new opening. CustomOpeningType is rebuilt as a new
        /// instance from its name, width, height and family, and a null custom type stays null, so
        /// the copy never shares that object with the source.
        /// </summary>
        private static OpeningAttachment CloneOpening(OpeningAttachment source)
        {
            return new OpeningAttachment
            {
                SourceId = source.SourceId,
                GridId = source.GridId,
                PerpendicularGrid1 = source.PerpendicularGrid1,
                Offset = source.Offset,
                OpeningFamily = source.OpeningFamily,
                OpeningType = source.OpeningType,
                FramingFamily = source.FramingFamily,
                FramingType = source.FramingType,
                HeaderHeight = source.HeaderHeight,
                StudsQty = source.StudsQty,
                HeaderQty = source.HeaderQty,
                HeaderOrientation = source.HeaderOrientation,
                CustomOpeningType = source.CustomOpeningType == null
                    ? null
                    : new CustomOpeningType(
                        source.CustomOpeningType.Name,
                        source.CustomOpeningType.Width,
                        source.CustomOpeningType.Height,
                        source.CustomOpeningType.FamilyName)
            };
        }

        /// <summary>
        /// Custom mode switches input from the stock type picker to the name, width and height
        /// fields, then recalculates with the new mode.
        /// </summary>
        private void CustomOpeningTypechkBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowsDoorsTypeCmbox.IsEnabled = false;
            OpeningTypeTxtBlock.IsEnabled = false;
            NameTxtBox.IsEnabled = true;
            WidthTxtBox.IsEnabled = true;
            HeightTxtBox.IsEnabled = true;
            NameTxtBlock.IsEnabled = true;
            WidthTxtBlock.IsEnabled = true;
            HeightTxtBlock.IsEnabled = true;
            CalculateRest();
        }

        /// <summary>
        /// Reverses the checked handler exactly, re-enabling the stock type picker and disabling
        /// the custom fields, then recalculates again.
        /// </summary>
        private void CustomOpeningTypechkBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowsDoorsTypeCmbox.IsEnabled = true;
            OpeningTypeTxtBlock.IsEnabled = true;
            NameTxtBox.IsEnabled = false;
            WidthTxtBox.IsEnabled = false;
            HeightTxtBox.IsEnabled = false;
            NameTxtBlock.IsEnabled = false;
            WidthTxtBlock.IsEnabled = false;
            HeightTxtBlock.IsEnabled = false;
            CalculateRest();
        }

        /// <summary>
        /// Any width edit triggers a recalculation, so derived values follow the typed width on
        /// every keystroke.
        /// </summary>
        private void WidthTxtBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            CalculateRest();
        }
   
        /// <summary>
        /// With nested column connections the knee, base and wind-post base plate families are not
        /// picked here, so those boxes are disabled; their values are still read by
        /// GetVelmeBexDataModel.
        /// </summary>
        private void UseColumnNestedConnectionsChkBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Knee_Plate_Family.IsEnabled = false;
            Base_Plate_Family.IsEnabled = false;
            Wind_post_Base_Plate_Family.IsEnabled = false;
        }

        private void UseColumnNestedConnectionsChkBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Knee_Plate_Family.IsEnabled = true;
            Base_Plate_Family.IsEnabled = true;
            Wind_post_Base_Plate_Family.IsEnabled = true;
        }

        /// <summary>
        /// Nested rafter connections disable only the apex plate family picker.
        /// </summary>
        private void UseRafterNestedConnectionsChkBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Apex_plate_Family.IsEnabled = false;
        }

        private void UseRafterNestedConnectionsChkBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Apex_plate_Family.IsEnabled = true;
        }

        /// <summary>
        /// Precise girt spacing disables the top spacing box; the value is still read into the
        /// model whichever mode is active.
        /// </summary>
        private void Girt_Spacing_Precise_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Top_Girt_Spacing.IsEnabled = false;
        }

        private void Girt_Spacing_Precise_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Top_Girt_Spacing.IsEnabled = true;
        }

        /// <summary>
        /// Rebuilds the blocking type list for the newly chosen family: it clears the old types,
        /// fills the list from the chosen family under the "Structural Framing" category, and then
        /// selects the first entry. ApplyVelmeBexDataModel depends on this running before it
        /// restores the saved type.
        /// </summary>
        private void Purlin_Blocking_Family_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Purlin_Blocking_Type.Items.Clear();
            PoulateFamilyTypes(sender, Purlin_Blocking_Type, "Structural Framing");
            Purlin_Blocking_Type.SelectedIndex = 0;
        }
    }
}
