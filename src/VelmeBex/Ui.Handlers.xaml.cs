/*
 * Event handlers for a WPF window that collects framing settings. They show, hide and lock the
 * purlin and girt blocking controls. They keep combo boxes in step with the numbered XGrids and
 * lettered YGrids lists and build opening attachments from validated inputs. They recompute the
 * remaining distance from an opening to the second grid of a span. They also pass a generation
 * request on to _wpfArgHandler. Grid lists, GridAttachments and the pending-generation fields are
 * shared by these handlers. GetPendingGenerationModel and CompleteGenerationRequest must follow a
 * Generate click, or the button stays disabled and later clicks do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using MonitoredUndo;

namespace VelmeBex;

public partial class Ui : Window, INotifyPropertyChanged, ISupportsUndo
{
    #region Functions

    /// <summary>
    /// Links purlin blocking to the purlin selection by locking the blocking combos and copying the
    /// purlin indices. The IsLoaded guard skips Checked events raised before the window has
    /// finished loading.
    /// </summary>
    private void Purlin_Blocking_As_Purlin_Checked(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            this.Purlin_Blocking_Family.IsEnabled = false;
            this.Purlin_Blocking_Type.IsEnabled = false;

            // Copying indices rather than items assumes both combo pairs hold the same lists in
            // the same order, otherwise a different family or type gets selected.
            this.Purlin_Blocking_Family.SelectedIndex = Purlin_Family.SelectedIndex;
            this.Purlin_Blocking_Type.SelectedIndex = Purlin_Type.SelectedIndex;
        }
    }
    private void Girt_Blocking_As_Girt_Checked(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            this.Girt_Blocking_Family.IsEnabled = false;
            this.Girt_Blocking_Type.IsEnabled = false;

            this.Girt_Blocking_Family.SelectedIndex = Girt_Family.SelectedIndex;
            this.Girt_Blocking_Type.SelectedIndex = Girt_Type.SelectedIndex;
        }
    }

    /// <summary>
    /// Column placement between columns excludes both over-column options, so they are cleared as
    /// well as disabled.
    /// </summary>
    private void Between_Columns_Checked(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            this.OverSideChkBox.IsChecked = false;
            this.OverEndChkBox.IsChecked = false;
            this.OverSideChkBox.IsEnabled = false;
            this.OverEndChkBox.IsEnabled = false;

        }
    }

    /// <summary>
    /// Runs without an IsLoaded guard, so it also applies during loading. It defaults to the side
    /// option with the end option left as it was.
    /// </summary>
    private void Over_Columns_Checked(object sender, RoutedEventArgs e)
    {
        this.OverSideChkBox.IsEnabled = true;
        this.OverEndChkBox.IsEnabled = true;
        this.OverSideChkBox.IsChecked = true;
    }

    /// <summary>
    /// Only unlocks the blocking combos; the indices copied while linked stay selected until the
    /// user changes them.
    /// </summary>
    private void Purlin_Blocking_As_Purlin_Unchecked(object sender, RoutedEventArgs e)
    {
        this.Purlin_Blocking_Family.IsEnabled = true;
        this.Purlin_Blocking_Type.IsEnabled = true;
    }
    private void Girt_Blocking_As_Girt_Unchecked(object sender, RoutedEventArgs e)
    {
        this.Girt_Blocking_Family.IsEnabled = true;
        this.Girt_Blocking_Type.IsEnabled = true;
    }

    /// <summary>
    /// While linked, the blocking type follows each purlin type change. The family is only copied
    /// when the link is first checked.
    /// </summary>
    private void Purlin_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.Purlin_Blocking_As_Purlin.IsChecked == true)
        {
            this.Purlin_Blocking_Type.SelectedIndex = Purlin_Type.SelectedIndex;
        }
    }
    private void Girt_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.Girt_Blocking_As_Girt.IsChecked == true)
        {
            this.Girt_Blocking_Type.SelectedIndex = Girt_Type.SelectedIndex;
        }
    }

    /// <summary>
    /// Shows every blocking-related control together. UpdateLayout forces an immediate measure and
    /// arrange so the new layout appears at once.
    /// </summary>
    private void Purlin_Blocking_Checked(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            this.Purlin_Blocking_Spacing.Visibility = Visibility.Visible;
            this.Purlin_Blocking_Spacing_Text.Visibility = Visibility.Visible;
            this.Purlin_Blocking_As_Purlin.Visibility = Visibility.Visible;
            this.Purlin_Blocking_Family_Text.Visibility = Visibility.Visible;
            this.Purlin_Blocking_Type_Text.Visibility = Visibility.Visible;
            this.Purlin_Blocking_Family.Visibility = Visibility.Visible;
            this.Purlin_Blocking_Type.Visibility = Visibility.Visible;
            UpdateLayout();

        }
    }
    private void Purlin_Blocking_Unchecked(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            // Hidden keeps the controls' layout space reserved, unlike Collapsed, so surrounding
            // controls do not shift when blocking is turned off.
            this.Purlin_Blocking_Spacing.Visibility = Visibility.Hidden;
            this.Purlin_Blocking_Spacing_Text.Visibility = Visibility.Hidden;
            this.Purlin_Blocking_As_Purlin.Visibility = Visibility.Hidden;
            this.Purlin_Blocking_Family_Text.Visibility = Visibility.Hidden;
            this.Purlin_Blocking_Type_Text.Visibility = Visibility.Hidden;
            this.Purlin_Blocking_Family.Visibility = Visibility.Hidden;
            this.Purlin_Blocking_Type.Visibility = Visibility.Hidden;
            UpdateLayout();

        }
    }

    private void Girt_Blocking_Checked(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            this.Girt_Blocking_Spacing.Visibility = Visibility.Visible;
            this.GirtBlockingSpacingTxt.Visibility = Visibility.Visible;
            this.Girt_Blocking_As_Girt.Visibility = Visibility.Visible;
            this.Girt_Blocking_Family_Text.Visibility = Visibility.Visible;
            this.Girt_Blocking_Type_Text.Visibility = Visibility.Visible;
            this.Girt_Blocking_Family.Visibility = Visibility.Visible;
            this.Girt_Blocking_Type.Visibility = Visibility.Visible;
            UpdateLayout();
        }

    }
    private void Girt_Blocking_Unchecked(object sender, RoutedEventArgs e)
    {
        if (IsLoaded)
        {
            this.Girt_Blocking_Spacing.Visibility = Visibility.Hidden;
            this.GirtBlockingSpacingTxt.Visibility = Visibility.Hidden;
            this.Girt_Blocking_As_Girt.Visibility = Visibility.Hidden;
            this.Girt_Blocking_Family_Text.Visibility = Visibility.Hidden;
            this.Girt_Blocking_Type_Text.Visibility = Visibility.Hidden;
            this.Girt_Blocking_Family.Visibility = Visibility.Hidden;
            this.Girt_Blocking_Type.Visibility = Visibility.Hidden;
            UpdateLayout();
        }
    }

    #endregion
    /// <summary>
    /// Handles XGrids or YGrids changes by moving PropertyChanged subscriptions with the items, so
    /// Id edits on new rows reach EntityViewModelPropertyChanged. Only Remove and Add are handled;
    /// other actions change no subscriptions.
    /// </summary>
    private void ContentCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
        {
            foreach (CB_Grid vm in e.OldItems)
            {
                vm.PropertyChanged -= EntityViewModelPropertyChanged;
            }
        }
        else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
        {
            foreach (CB_Grid vm in e.NewItems)
            {
                vm.PropertyChanged += EntityViewModelPropertyChanged;
            }
        }
        RecordFormUndoSnapshot();

        // Grid choices are rebuilt from scratch: the first Id and the closing line of each axis.
        // For example, three X rows starting at "1" and two Y rows starting at "A" give "1", "4",
        // "A", "C".
        GridsCmbox.Items.Clear();

        List<string> grids = new List<string>();
        if (XGrids.Count > 0)
        {
            grids.Add(XGrids.Select(x => x.Id).FirstOrDefault());
            // Count + 1 names the grid line after the last row, matching the ids XAdd_Click and
            // YAdd_Click create.
            grids.Add((XGrids.Count + 1).ToString());
        }
        if (YGrids.Count > 0)
        {
            grids.Add(YGrids.Select(Y => Y.Id).FirstOrDefault());
            // GetFirstLetterAfter returns "" beyond 26, so with 26 Y rows the closing entry is an
            // empty string.
            grids.Add(GetFirstLetterAfter(YGrids.Count + 1));
        }
        foreach (string i in grids)
        {
            GridsCmbox.Items.Add(i.ToString());
        }

        // Selecting the first entry refills PerpendicularGrid1cmbox through
        // GridsCmbox_SelectionChanged before the offset is recomputed.
        GridsCmbox.SelectedIndex = 0;
        CalculateRest();
    }

    /// <summary>
    /// Public so it can be attached to each CB_Grid's PropertyChanged. Only Id changes rebuild the
    /// grid choices, while every property change, such as a spacing edit, recomputes the offset.
    /// </summary>
    public void EntityViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Id")
        {
            GridsCmbox.Items.Clear();
            List<string> grids = new List<string>();
            if (XGrids.Count > 0)
            {
                grids.Add(XGrids.Select(x => x.Id).FirstOrDefault());
                grids.Add((XGrids.Count + 1).ToString());
            }
            if (YGrids.Count > 0)
            {
                grids.Add(YGrids.Select(Y => Y.Id).FirstOrDefault());
                grids.Add(GetFirstLetterAfter(YGrids.Count + 1));
            }
            foreach (string i in grids)
            {
                GridsCmbox.Items.Add(i.ToString());
            }
            GridsCmbox.SelectedIndex = 0;
        }

        CalculateRest();
    }
    #region Click Events
    private void XAdd_Click(object sender, RoutedEventArgs e)
    {
        // New X rows are numbered by position: with three rows, the new one gets Id "4".
        XGrids.Add(new CB_Grid((XGrids.Count + 1).ToString()));
    }
    private void YAdd_Click(object sender, RoutedEventArgs e)
    {
        // Y rows get letters by position: with two rows, the new one is "C". Past 26 rows the Id
        // is "".
        string letter = GetFirstLetterAfter(YGrids.Count + 1);
        letter = letter != null ? letter : "";
        YGrids.Add(new CB_Grid(letter));
    }
    private void XDelete_Click(object sender, RoutedEventArgs e)
    {
        // Rows are removed only from the end, so the positional numbering and lettering of the
        // remaining rows stays consistent.
        if (XGrids.Count > 0)
        {
            XGrids.RemoveAt(XGrids.Count - 1);
        }
    }
    private void YDelete_Click(object sender, RoutedEventArgs e)
    {
        if (YGrids.Count > 0)
        {
            YGrids.RemoveAt(YGrids.Count - 1);
        }
    }

    /// <summary>
    /// Maps a 1-based position to a capital letter by counting through A–Z: 1 gives "A" and 3 gives
    /// "C". Zero, negative values and anything above 26 give "".
    /// </summary>
    private string GetFirstLetterAfter(int position)
    {
        int number = 0;
        for (char alphabet = 'A'; alphabet <= 'Z'; alphabet++)
        {
            ++number;
            if (number == position)
            {
                return alphabet.ToString();
            }
        }
        return "";
    }

    private void PopulateDoorsAndWindows()
    {
        // Categ_Family_FTypes is keyed by category name, and each inner dictionary by family name.
        bool WindowsContains = Categ_Family_FTypes.TryGetValue("Windows", out var WindowsDic);
        bool DoorsContains = Categ_Family_FTypes.TryGetValue("Doors", out var DoorsDic);

        if (WindowsContains)
        {
            // Window families are sorted and added before door families, so the combined list is
            // sorted only within each category. A family name present in both categories appears
            // twice.
            List<string> WindowsFamNames = WindowsDic.Select(x => x.Key).ToList();
            WindowsFamNames.Sort();
            foreach (string famtype in WindowsFamNames)
            {
                WindowsDoorsFamilyCmbox.Items.Add(famtype);
            }

        }
        if (DoorsContains)
        {
            List<string> DoorsFamNames = DoorsDic.Select(x => x.Key).ToList();
            DoorsFamNames.Sort();
            foreach (string famtype in DoorsFamNames)
            {
                WindowsDoorsFamilyCmbox.Items.Add(famtype);
            }
        }

        // The first family is selected only when at least one category exists, which triggers the
        // type refill below.
        if (WindowsContains || DoorsContains)
        {
            WindowsDoorsFamilyCmbox.SelectedIndex = 0;
        }
    }

    private void WindowsDoorsFamilyCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The type list is cleared once, before lookups in both categories fill the same combo,
        // and then the first entry is selected.
        WindowsDoorsTypeCmbox.Items.Clear();

        PoulateFamilyTypes(sender, WindowsDoorsTypeCmbox, "Windows");
        PoulateFamilyTypes(sender, WindowsDoorsTypeCmbox, "Doors");

        WindowsDoorsTypeCmbox.SelectedIndex = 0;

    }
    private void AddGridAttachments_Click(object sender, RoutedEventArgs e)
    {
        // Any grid row with zero or negative spacing blocks adding an attachment, because spans
        // are measured from these spacings.
        bool xSpacingMissing = XGrids.Select(x => x.Spacing).Any(s => s <= 0);
        bool ySpacingMissing = YGrids.Select(y => y.Spacing).Any(s => s <= 0);

        if (xSpacingMissing || ySpacingMissing)
        {
            MessageBox.Show("spacing can't be zero values");
        }
        else
        {
            // Lengths are parsed with TryParseLength here, while CalculateRest uses
            // double.TryParse on the same text boxes.
            bool IsParsedOffset = TryParseLength(OffsettxtBox.Text, out double Offset);
            bool IsParsedHeaderHeight = TryParseLength(HeaderHeightTxtBox.Text, out double HeaderHeight);
            bool IsParsedWidth = TryParseLength(WidthTxtBox.Text, out double width);
            bool IsParsedHeight = TryParseLength(HeightTxtBox.Text, out double height);

            // Width and height must parse only for a custom opening type. With the box unchecked
            // this is true whatever those fields contain.
            bool CustomOpeningParsedValue =
                CustomOpeningTypechkBox.IsChecked == true ? IsParsedWidth && IsParsedHeight : true;

            // A custom opening needs no selected type, since OpeningType then comes from
            // NameTxtBox and the sizes go into CustomOpeningType.
            if (GridsCmbox.SelectedItem != null && IsParsedOffset && PerpendicularGrid1cmbox.SelectedItem != null && IsParsedHeaderHeight && CustomOpeningParsedValue
                && WindowsDoorsFamilyCmbox.SelectedItem != null && (CustomOpeningTypechkBox.IsChecked == true || WindowsDoorsTypeCmbox.SelectedItem != null))
            {
                GridAttachments.Add(
                new OpeningAttachment()
                {
                    GridId = GridsCmbox.SelectedItem.ToString(),
                    PerpendicularGrid1 = PerpendicularGrid1cmbox.SelectedItem.ToString(),
                    OpeningFamily = WindowsDoorsFamilyCmbox.SelectedItem.ToString(),
                    OpeningType = CustomOpeningTypechkBox.IsChecked == true ? NameTxtBox.Text : WindowsDoorsTypeCmbox.SelectedItem.ToString(),
                    FramingFamily = FramingFamilyCmbox.SelectedItem.ToString(),
                    FramingType = FramingTypeCmbox.SelectedItem?.ToString(),
                    Offset = Offset,
                    HeaderHeight = HeaderHeight,
                    HeaderQty = HeadersQuantitycmbox.SelectedItem.ToString(),
                    StudsQty = StudsQuantitycmbox.SelectedItem.ToString(),
                    HeaderOrientation = IsVertical.IsChecked == true ? "Vertical" : "Horizontal",
                    CustomOpeningType = CustomOpeningTypechkBox.IsChecked == true ? new CustomOpeningType(
                        NameTxtBox.Text,
                        width,
                        height,
                        WindowsDoorsFamilyCmbox.SelectedItem.ToString()) : null
                }
                );
            }
            else
            {
                MessageBox.Show("Please Enter Valid Values");
            }
        }

    }
    private void DeleteGridAttachments_Click(object sender, RoutedEventArgs e)
    {
        // SelectedIndex is -1 when no row is selected, so nothing is removed in that case.
        var selectedIndex = GridAttachmentsPropertyGrid.SelectedIndex;

        if (GridAttachments.Count > 0 && selectedIndex >= 0)
        {
            GridAttachments.RemoveAt(selectedIndex);
        }

    }
    #endregion


    /// <summary>
    /// Decides which axis the chosen grid is on and lists the spans of the other axis, including
    /// the span up to the closing line. For example, Y rows A and B give "span 1 (Grid A-B)" and
    /// "span 2 (Grid B-C)".
    /// </summary>
    private void GridsCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        List<string> grids_X = new List<string>(XGrids.Select(x => x.Id));
        grids_X.Add((XGrids.Count + 1).ToString());

        List<string> grids_Y = new List<string>(YGrids.Select(Y => Y.Id));
        grids_Y.Add(GetFirstLetterAfter(YGrids.Count + 1));

        string? selectedGrid = ((System.Windows.Controls.ComboBox)sender).SelectedItem?.ToString();

        // The X list is checked first, so an Id present on both axes is treated as an X grid. A
        // null selection matches neither list and leaves the span list empty.
        bool isXGrid = grids_X.Contains(selectedGrid);


        PerpendicularGrid1cmbox.Items.Clear();

        if (isXGrid)
        {
            foreach (string i in grids_Y)
            {
                // The last label only closes the previous span, so the loop stops there. IndexOf
                // finds the first match, so labels are expected to be unique.
                if (!grids_Y.IndexOf(i).Equals(grids_Y.Count() - 1))
                {
                    string span = $"span {grids_Y.IndexOf(i) + 1} (Grid {i}-{grids_Y[grids_Y.IndexOf(i) + 1]})";
                    PerpendicularGrid1cmbox.Items.Add(span);
                }
                else { break; }
            }

        }
        else if (grids_Y.Contains(selectedGrid))
        {
            foreach (string i in grids_X)
            {
                if (!grids_X.IndexOf(i).Equals(grids_X.Count()-1))
                {
                    string span = $"span {grids_X.IndexOf(i) + 1} (Grid {i}-{grids_X[grids_X.IndexOf(i) + 1]})";
                    PerpendicularGrid1cmbox.Items.Add(span);
                }
                else { break; }
            }
        }


        PerpendicularGrid1cmbox.SelectedIndex = 0;

    }

    /// <summary>
    /// Refills framing types for the newly selected family and selects the first one.
    /// </summary>
    private void FramingFamilyCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        FramingTypeCmbox.Items.Clear();
        PoulateFamilyTypes(sender, FramingTypeCmbox, "Structural Framing");


        FramingTypeCmbox.SelectedIndex = 0;
    }

    private void WindowsDoorsTypeCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        CalculateRest();
    }

    private void PerpendicularGrid1cmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        CalculateRest();
    }
    private void OffsettxtBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        CalculateRest();
    }

    /// <summary>
    /// Computes the distance from the opening to the second grid of the chosen span as span spacing
    /// − opening width − offset. For example, spacing 6000, width 1200 and offset 1000 give 3800. A
    /// custom opening takes its width from WidthTxtBox, and a catalogue opening takes it from the
    /// Revit type.
    /// </summary>
    private void CalculateRest()
    {
        if (CustomOpeningTypechkBox.IsChecked == true)
        {
            if (double.TryParse(OffsettxtBox.Text, out double offsetFromGrid1) && double.TryParse(WidthTxtBox.Text, out double openingWidth))
            {
                List<CB_Grid> Grids = new List<CB_Grid>(XGrids);
                Grids.AddRange(YGrids);


                // Recovers the span's first grid Id from the label text: "span 1 (Grid A-B)"
                // splits on spaces into "A-B)", whose part before '-' is "A". Ids containing
                // spaces or dashes would not survive this parse.
                string? firstGridId = PerpendicularGrid1cmbox.SelectedItem?.ToString().Split(' ').ElementAtOrDefault(3)?.Split('-').FirstOrDefault();

                // The first grid's own Spacing is the span length. If no grid matches, every step
                // stays null and the result prints as an empty string.
                double? spanLength = Grids.Find(x => x.Id == firstGridId)?.Spacing;
                double? spanLessOpening = spanLength - openingWidth;

                double? offsetFromGrid2 = spanLessOpening - offsetFromGrid1;

                OffsetFromGrid2.Text = offsetFromGrid2.ToString();


            }
            else
            {
                OffsetFromGrid2.Text = "0";
            }
        }
        else if (double.TryParse(OffsettxtBox.Text, out double offsetFromGrid1))
        {
            // Finds the type in the document whose family name and type name match the two combo
            // selections.
            var openingSymbol = new FilteredElementCollector(_doc).OfClass(typeof(FamilySymbol)).WhereElementIsElementType().Cast<FamilySymbol>().Where(x => x.FamilyName == WindowsDoorsFamilyCmbox.SelectedItem?.ToString() && x.Name == WindowsDoorsTypeCmbox.SelectedItem?.ToString()
                ).FirstOrDefault();

            // Generic width is tried first, then window width. When neither exists or no type
            // matched, the width falls back to 0.
            double? width = openingSymbol?.get_Parameter(BuiltInParameter.GENERIC_WIDTH)?.AsDouble() ?? openingSymbol?.get_Parameter(BuiltInParameter.WINDOW_WIDTH)?.AsDouble();
            // The width is converted with ConvertToMM before it is subtracted from the grid
            // spacing.
            double openingWidth = (width ?? 0).ConvertToMM();


            List<CB_Grid> Grids = new List<CB_Grid>(XGrids);
            Grids.AddRange(YGrids);


            string? firstGridId = PerpendicularGrid1cmbox.SelectedItem?.ToString().Split(' ').ElementAtOrDefault(3)?.Split('-').FirstOrDefault();

            double? spanLength = Grids.Find(x => x.Id == firstGridId)?.Spacing;
            double? spanLessOpening = spanLength - openingWidth;


            double? offsetFromGrid2 = spanLessOpening - offsetFromGrid1;

            OffsetFromGrid2.Text = offsetFromGrid2.ToString();
        }
        else
        {
            // Unparseable offset text resets the result to "0" rather than leaving a stale value.
            OffsetFromGrid2.Text = "0";
        }
    }

    private void GridAttachmentsPropertyGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        if (e.PropertyDescriptor is System.ComponentModel.PropertyDescriptor pd)
        {
            // Don't show the SourceId property.
            if (pd.Name == "SourceId")
            {
                e.Cancel = true;
                return;
            }

            // Set a friendlier display name from the [DisplayName] attribute if one exists:  
            e.Column.Header = pd.DisplayName ?? pd.Name;
        }
    }
    private void YDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        if (e.PropertyDescriptor is System.ComponentModel.PropertyDescriptor pd)
        {
            // Don't show the SourceId property.
            if (pd.Name == "SourceId")
            {
                e.Cancel = true;
                return;
            }

            // Set a friendlier display name from the [DisplayName] attribute if one exists:  
            e.Column.Header = pd.DisplayName ?? pd.Name;



            // Only the Y grid table hides these two columns. Hidden keeps the columns in the grid
            // but does not display them.
            if (pd.DisplayName == "Add SkyLight" || pd.DisplayName == "Add Roof Bracing")
            {
                e.Column.Visibility = Visibility.Hidden;
            }
        }
    }
    private void XDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
    {
        if (e.PropertyDescriptor is System.ComponentModel.PropertyDescriptor pd)
        {
            // Don't show the SourceId property.
            if (pd.Name == "SourceId")
            {
                e.Cancel = true;
                return;
            }

            // Set a friendlier display name from the [DisplayName] attribute if one exists:  
            e.Column.Header = pd.DisplayName ?? pd.Name;
        }
    }


    private void GenerateBtn_Click(object sender, RoutedEventArgs e)
    {
        // Ignores clicks while a previous request is still pending, so only one model is handed
        // over at a time.
        if (_generationPending)
        {
            return;
        }

        var licenseResult = VelmeBex.Licensing.LicenseManager.Current.EnsureValidForFeature();
        if (!licenseResult.IsFeatureAllowed)
        {
            MessageBox.Show(
                licenseResult.Message ?? "A valid license is required to run automation.",
                "VelmeBex Licensing",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);

            return;
        }

        // The model is captured at click time and held until CompleteGenerationRequest clears it.
        // The button stays disabled until then.
        _pendingGenerationModel = GetVelmeBexDataModel();
        _generationPending = true;
        Generate.IsEnabled = false;
        _wpfArgHandler.Raise(this);
    }

    public VelmeBexDataModel GetPendingGenerationModel()
    {
        // Throws when called with no click pending, including after CompleteGenerationRequest.
        return _pendingGenerationModel
            ?? throw new InvalidOperationException("No VelmeBex generation request is pending.");
    }

    /// <summary>
    /// Clears the pending state and re-enables Generate. Until this runs, every later Generate
    /// click returns early.
    /// </summary>
    public void CompleteGenerationRequest()
    {
        _pendingGenerationModel = null;
        _generationPending = false;
        Generate.IsEnabled = true;
    }
}
