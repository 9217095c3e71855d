/*
 * A WPF dialog that builds a list of opening attachments, each tying a grid and its perpendicular
 * grids to an opening family/type and a framing family/type. Combo boxes are filled from the
 * category → family → type dictionary and the X/Y grid collections passed to the constructor.
 * Selection changes cascade: main grid to perpendicular grid 1 to grid 2, and family to type. The
 * attachment collection is the caller's own instance, so adding and deleting change the caller's
 * data directly. The chosen opening type's height, read from the Revit document, is combined with
 * grid spacing and the typed offset to show a remaining distance.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelmeBex
{
    /// <summary>
    /// Interaction logic for OpeningsWindow.xaml
    /// </summary>
    public partial class OpeningsWindow : Window
    {
        /// <summary>
        /// A grid chosen from one of these two sets gets its perpendicular candidates from the
        /// other set.
        /// </summary>
        public ObservableCollection<CB_Grid> XGrids { get; set; }
        public ObservableCollection<CB_Grid> YGrids { get; set; }
        public Document _doc { get; private set; }
        /// <summary>
        /// The constructor replaces this initializer's instance with the caller's collection, so
        /// later Add/RemoveAt calls change the caller's list and the bound property grid through
        /// ObservableCollection notifications.
        /// </summary>
        ObservableCollection<OpeningAttachment> GridAttachments { get; set; } = new ObservableCollection<OpeningAttachment>();

        /// <summary>
        /// Looked up by the literal keys "Windows", "Doors" and "Structural Framing". A missing key
        /// leaves the matching combo boxes empty.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> Categ_Family_FTypes { get; set; } = new Dictionary<string, Dictionary<string, List<string>>>();

        public OpeningsWindow(Document _doc, ObservableCollection<CB_Grid> XGrids, ObservableCollection<CB_Grid> YGrids, Dictionary<string, Dictionary<string, List<string>>> Categ_Family_FTypes, ObservableCollection<OpeningAttachment> GridAttachments)
        {
            this._doc = _doc;
            this.XGrids = XGrids;
            this.YGrids = YGrids;
            this.GridAttachments = GridAttachments;
            this.Categ_Family_FTypes = Categ_Family_FTypes;
            InitializeComponent();
            Help.RichToolTipService.Enable(this);
            ThemeManager.ApplyToWindow(this);

            // Must run after the fields are assigned, because setting SelectedIndex while
            // populating raises SelectionChanged handlers that read the dictionary and _doc.
            PopulateComboBoxes();
            GridAttachmentsPropertyGrid.ItemsSource = GridAttachments;
        }

        /// <summary>
        /// Filling a family box and setting its SelectedIndex to 0 raises its SelectionChanged
        /// handler, which fills the matching type box.
        /// </summary>
        private void PopulateComboBoxes()
        {
            PopulateGrids();
            PopulateDoorsAndWindows();
            PopulateFraming();
        }

        private void PopulateFraming()
        {
            if (Categ_Family_FTypes.TryGetValue("Structural Framing", out Dictionary<string, List<string>> types))
            {
                // Family names are sorted with the default string comparer before they are added.
                var list = types.Select(x => x.Key).ToList();
                list.Sort();

                foreach (var item in list)
                    FramingFamilyCmbox.Items.Add(item);

                FramingFamilyCmbox.SelectedIndex = 0;
            }
        }

        private void PopulateGrids()
        {
            // Clearing first keeps a repeated call from duplicating entries.
            GridsCmbox.Items.Clear();

            List<string> names = new List<string>();

            // X ids come first, then Y ids, unsorted. No selection is set, so the perpendicular
            // boxes stay empty until the user picks a grid.
            names.AddRange(XGrids.Select(x => x.Id));
            names.AddRange(YGrids.Select(Y => Y.Id));

            foreach (var item in names)
                GridsCmbox.Items.Add(item.ToString());
        }

        /// <summary>
        /// Windows and doors share one combo box. Each category is sorted on its own, windows
        /// first, so windows {W2, W1} and doors {D1} give W1, W2, D1. A family name found in both
        /// categories appears twice.
        /// </summary>
        private void PopulateDoorsAndWindows()
        {
            bool hasWindows = Categ_Family_FTypes.TryGetValue("Windows", out Dictionary<string, List<string>> typesW);
            bool hasDoors = Categ_Family_FTypes.TryGetValue("Doors", out Dictionary<string, List<string>> typesD);

            if (hasWindows)
            {
                var list = typesW.Select(x => x.Key).ToList();
                list.Sort();

                foreach (var item in list)
                    WindowsDoorsFamilyCmbox.Items.Add(item);
            }
            if (hasDoors)
            {
                var list = typesD.Select(x => x.Key).ToList();
                list.Sort();

                foreach (var item in list)
                    WindowsDoorsFamilyCmbox.Items.Add(item);
            }

            if (hasWindows || hasDoors)
                WindowsDoorsFamilyCmbox.SelectedIndex = 0;
        }

        /// <summary>
        /// Appends without clearing, so callers clear the target box first. A null selection, a
        /// missing category or a missing family name adds nothing.
        /// </summary>
        private void PoulateFamilyTypes(object sender, ComboBox ComboboxToChange, string Category)
        {
            string familyName = ((ComboBox)sender).SelectedItem?.ToString();
            if (familyName != null &&
                Categ_Family_FTypes.TryGetValue(Category, out Dictionary<string, List<string>> familyTypes) &&
                familyTypes.TryGetValue(familyName, out List<string> types))
            {
                foreach (var item in types)
                    ComboboxToChange.Items.Add(item);
            }
        }


        private void WindowsDoorsFamilyCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WindowsDoorsTypeCmbox.Items.Clear();
            // Called for both categories because the family box mixes them. Usually only one
            // lookup finds the family, but a name found in both categories gets both type lists.
            PoulateFamilyTypes(sender, WindowsDoorsTypeCmbox, "Windows");
            PoulateFamilyTypes(sender, WindowsDoorsTypeCmbox, "Doors");

            // Selecting index 0 raises WindowsDoorsTypeCmbox_SelectionChanged, which refreshes the
            // computed distance for the new type.
            WindowsDoorsTypeCmbox.SelectedIndex = 0;
        }

        private void AddGridAttachments_Click(object sender, RoutedEventArgs e)
        {
            // Every combo selection and a parsable offset are required; otherwise the click leaves
            // the collection unchanged.
            if (GridsCmbox.SelectedItem != null &&
                double.TryParse(OffsettxtBox.Text, out double Offset) && PerpendicularGrid1cmbox.SelectedItem != null && PerpendicularGrid2cmbox.SelectedItem != null &&
                WindowsDoorsFamilyCmbox.SelectedItem != null && WindowsDoorsTypeCmbox.SelectedItem != null &&
                FramingFamilyCmbox.SelectedItem != null && FramingTypeCmbox.SelectedItem != null)
            {
                GridAttachments.Add(new OpeningAttachment
                {
                    GridId = GridsCmbox.SelectedItem.ToString(),
                    PerpendicularGrid1 = PerpendicularGrid1cmbox.SelectedItem.ToString(),
                    OpeningFamily = WindowsDoorsFamilyCmbox.SelectedItem.ToString(),
                    OpeningType = WindowsDoorsTypeCmbox.SelectedItem.ToString(),
                    FramingFamily = FramingFamilyCmbox.SelectedItem.ToString(),
                    FramingType = FramingTypeCmbox.SelectedItem.ToString(),
                    Offset = Offset
                });
            }
        }

        private void DeleteGridAttachments_Click(object sender, RoutedEventArgs e)
        {
            // Removes the most recently added entry, not the row selected in the grid; with an
            // empty list the click does nothing.
            if (GridAttachments.Count > 0)
                GridAttachments.RemoveAt(GridAttachments.Count - 1);
        }

        private void GridsCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<string> Xnames = new List<string>(XGrids.Select(x => x.Id));
            List<string> Ynames = new List<string>(YGrids.Select(Y => Y.Id));

            string MainGrid = ((ComboBox)sender).SelectedItem?.ToString();

            PerpendicularGrid1cmbox.Items.Clear();
            PerpendicularGrid2cmbox.Items.Clear();

            // X is tested first, so an id present in both sets is treated as an X grid. An unknown
            // or null id leaves perpendicular grid 1 empty.
            if (Xnames.Contains(MainGrid))
            {
                foreach (string item in Ynames)
                    PerpendicularGrid1cmbox.Items.Add(item);
            }
            else if (Ynames.Contains(MainGrid))
            {
                foreach (string item in Xnames)
                    PerpendicularGrid1cmbox.Items.Add(item);
            }

            // Setting index 0 raises PerpendicularGrid1cmbox_SelectionChanged, which fills grid 2.
            PerpendicularGrid1cmbox.SelectedIndex = 0;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Attachments are already in the shared collection, so closing is enough to keep them.
            Close();
        }

        private void FramingFamilyCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FramingTypeCmbox.Items.Clear();
            PoulateFamilyTypes(sender, FramingTypeCmbox, "Structural Framing");

            FramingTypeCmbox.SelectedIndex = 0;
        }

        private void WindowsDoorsTypeCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scans every element type for the first FamilySymbol whose family and type names
            // match both opening selections.
            FamilySymbol openingSymbol = new FilteredElementCollector(_doc)
                .OfClass(typeof(FamilySymbol))
                .WhereElementIsElementType().Cast<FamilySymbol>()
                .Where(x => x.FamilyName == WindowsDoorsFamilyCmbox.SelectedItem?.ToString() && x.Name == WindowsDoorsTypeCmbox.SelectedItem?.ToString()).FirstOrDefault();

            // Height is read from GENERIC_HEIGHT, then from DOOR_HEIGHT, and is 0 when no symbol
            // or neither parameter is found. It then passes through ConvertToMM.
            double h = openingSymbol?.get_Parameter(BuiltInParameter.GENERIC_HEIGHT)?.AsDouble() ?? openingSymbol?.get_Parameter(BuiltInParameter.DOOR_HEIGHT)?.AsDouble() ?? 0;

            h = h.ConvertToMM();

            List<CB_Grid> Grids = new List<CB_Grid>(XGrids);
            Grids.AddRange(YGrids);

            // FindLast runs over X then Y, so an id present in both sets takes the Y grid's
            // spacing. When no grid matches, spacing is null, the lifted arithmetic below stays
            // null, and the box shows no number.
            double? spacing = Grids.FindLast(x => x.Id == PerpendicularGrid1cmbox.SelectedItem?.ToString())?.Spacing;


            if (double.TryParse(OffsettxtBox.Text, out double offset))
            {
                // For example, spacing 6000, height 2100 and offset 900 give 6000 − 2100 − 900 =
                // 3000.
                double? offsetFromGrid2 = spacing - h - offset;
                OffsetFromGrid2.Text = offsetFromGrid2.ToString();
            }
            else
            {
                OffsetFromGrid2.Text = "0";
            }
        }

        private void PerpendicularGrid1cmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PerpendicularGrid2cmbox.Items.Clear();
            var PerpGrid1 = ((ComboBox)sender);
            int index = PerpGrid1.SelectedIndex;

            // Grid 2 is only the item right after grid 1. For items A, B, C, picking B offers C,
            // and picking C offers nothing. With no selection (index −1) and a non-empty list, A
            // is offered. No selection is made in grid 2.
            if ((index + 1) > PerpGrid1.Items.Count - 1)
                return;


            PerpendicularGrid2cmbox.Items.Add(PerpGrid1.Items[index + 1]);
        }

        private void OffsettxtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Repeats the type handler's calculation on every edit, so the distance follows the
            // offset as it is typed. Unparsable text shows "0".
            if (double.TryParse(OffsettxtBox.Text, out double Offset))
            {
                FamilySymbol openingSymbol = new FilteredElementCollector(_doc)
                    .OfClass(typeof(FamilySymbol))
                    .WhereElementIsElementType().Cast<FamilySymbol>()
                    .Where(x => x.FamilyName == WindowsDoorsFamilyCmbox.SelectedItem?.ToString() && x.Name == WindowsDoorsTypeCmbox.SelectedItem?.ToString()).FirstOrDefault();

                double h = openingSymbol?.get_Parameter(BuiltInParameter.GENERIC_HEIGHT)?.AsDouble() ?? openingSymbol?.get_Parameter(BuiltInParameter.DOOR_HEIGHT)?.AsDouble() ?? 0;

                h = h.ConvertToMM();

                List<CB_Grid> Grids = new List<CB_Grid>(XGrids);
                Grids.AddRange(YGrids);

                double? spacing = Grids.FindLast(x => x.Id == PerpendicularGrid1cmbox.SelectedItem?.ToString())?.Spacing;

                double? offsetFromGrid2 = spacing - h - Offset;
                OffsetFromGrid2.Text = offsetFromGrid2.ToString();
            }
            else
            {
                OffsetFromGrid2.Text = "0";
            }


        }
    }
}
