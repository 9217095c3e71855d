/*
 * Fills the window's selection data and default control values from the open Revit document.
 * PopulateWithData builds Categ_Family_FTypes, which maps a category name to a map of family name
 * to type names. It fills that map first from the system types for walls, roofs, gutters, floors
 * and slab edges, then from every Family element in _doc, and finally sets text defaults and calls
 * PopulateComboBox. PopulateBeams and PopulateColumns read the "Structural Framing" and
 * "Structural Columns" entries of that map, so they offer only "00-None" unless the map was filled
 * first. Combo box items are appended, never cleared, so calling a populate method twice
 * duplicates its items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using MonitoredUndo;

namespace VelmeBex
{
    public partial class Ui : Window, INotifyPropertyChanged, ISupportsUndo
    {
        /// <summary>
        /// Every Add on Categ_Family_FTypes throws ArgumentException if the key already exists, so
        /// this method only works while the map holds none of the category names it adds.
        /// </summary>
        private void PopulateWithData()
        {
            // Any list in the returned types may be null. A null list still adds its category key,
            // mapped to an empty family dictionary.
            SystemFamilyTypes types = GetSystemFamilyTypes();
            List<WallType> walls = types.WallTypes;
            // Keeps only wall types whose category name is exactly "Walls". GroupBy followed by
            // Select(Key) yields each family name once, in first-seen order. The null-conditional
            // makes the whole result null when WallTypes is null, and that skips the loop below.
            List<string> wallFamilies = walls
                ?.Where(x => x.Category.Name == "Walls")
                .GroupBy(x => x.FamilyName)
                .Select(x => x.Key)
                .ToList();
            Dictionary<string, List<string>> wallsDic =
                new Dictionary<string, List<string>>();
            if (wallFamilies != null)
            {
                foreach (string item in wallFamilies)
                {
                    // A family's type names come from all wall types with that family name,
                    // without the category filter used above. Example: family "Basic Wall" with
                    // types "Generic 200" and "Exterior" gives the entry "Basic Wall" -> ["Generic
                    // 200", "Exterior"].
                    List<string> types_name = walls?
                        .Where(x => x.FamilyName == item)
                        .Select(x => x.Name)
                        .ToList();
                    wallsDic.Add(item, types_name);
                }
            }

            Categ_Family_FTypes.Add("Walls", wallsDic);

            List<RoofType> roofs = types.RoofTypes;
            List<string> roofFamilies = roofs
                ?.Where(x => x.Category.Name == "Roofs")
                .GroupBy(x => x.FamilyName)
                .Select(x => x.Key)
                .ToList();
            Dictionary<string, List<string>> roofsDic =
                new Dictionary<string, List<string>>();
            if (roofFamilies != null)
            {
                foreach (string item in roofFamilies)
                {
                    // roofs cannot be null here, because roofFamilies is only non-null when roofs
                    // was non-null.
                    List<string> types_name = roofs
                        .Where(x => x.FamilyName == item)
                        .Select(x => x.Name)
                        .ToList();
                    roofsDic.Add(item, types_name);
                }
            }

            Categ_Family_FTypes.Add("Roofs", roofsDic);

            List<GutterType> gutters = types.GutterTypes;
            List<string> gutterFamilies = gutters
                ?.Where(x => x.Category.Name == "Gutters")
                .GroupBy(x => x.FamilyName)
                .Select(x => x.Key)
                .ToList();
            Dictionary<string, List<string>> guttersDic =
                new Dictionary<string, List<string>>();
            if (gutterFamilies != null)
            {
                foreach (string item in gutterFamilies)
                {
                    List<string> types_name = gutters
                        .Where(x => x.FamilyName == item)
                        .Select(x => x.Name)
                        .ToList();
                    guttersDic.Add(item, types_name);
                }
            }

            Categ_Family_FTypes.Add("Gutters", guttersDic);

            List<FloorType> floors = types.FloorTypes;
            // Floor types are filed only under the "Structural Foundations" key, and only those
            // whose category has exactly that name; floor types of any other category are left out
            // of the map.
            List<string> floorFamilies = floors
                ?.Where(x => x.Category.Name == "Structural Foundations")
                .GroupBy(f => f.FamilyName)
                .Select(f => f.Key)
                .ToList();
            Dictionary<string, List<string>> floorsDic =
                new Dictionary<string, List<string>>();
            if (floorFamilies != null)
            {
                foreach (string item in floorFamilies)
                {
                    List<string> types_name = floors
                        .Where(x => x.FamilyName == item)
                        .Select(f => f.Name)
                        .ToList();
                    floorsDic.Add(item, types_name);
                }
            }

            Categ_Family_FTypes.Add("Structural Foundations", floorsDic);

            List<SlabEdgeType> slabEdges = types.SlabEdgeTypes;
            List<string> slabeEdgeFamilies = slabEdges
                ?.Where(x => x.Category.Name == "Slab Edges")
                .GroupBy(f => f.FamilyName)
                .Select(f => f.Key)
                .ToList();
            Dictionary<string, List<string>> slabEgdeDic =
                new Dictionary<string, List<string>>();
            if (slabeEdgeFamilies != null)
            {
                foreach (string item in slabeEdgeFamilies)
                {
                    List<string> types_name = slabEdges
                        .Where(x => x.FamilyName == item)
                        .Select(f => f.Name)
                        .ToList();
                    slabEgdeDic.Add(item, types_name);
                }
            }

            Categ_Family_FTypes.Add("Slab Edges", slabEgdeDic);

            // Collects every Family element in the document. Their categories drive the generic
            // part of the map below.
            List<Family> revitFamilies = new FilteredElementCollector(_doc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .ToList();
            List<Category> revitCategoies = revitFamilies
                .Select(x => x.FamilyCategory)
                .ToList();
            // Reduces the categories to distinct names, one entry per name even when many families
            // share a category.
            CategoriesNames = revitCategoies
                .GroupBy(x => x.Name).Select(x => x.Key).ToList();

            // "Structural Foundations" was already added from floor types. Removing it here keeps
            // the Add at the end of the loop from throwing on a duplicate key. Sort makes the
            // categories get processed in alphabetical order.
            CategoriesNames.Remove("Structural Foundations");
            CategoriesNames.Sort();

            foreach (string categ in CategoriesNames)
            {
                // Matching is by exact category name string, so each family lands under the one
                // name it was grouped by above.
                List<string> catFamilies = revitFamilies
                    .Where(x => x.FamilyCategory.Name == categ)
                    .Select(
                        c => c.Name).ToList();
                Dictionary<string, List<string>> FamTypeDic =
                    new Dictionary<string, List<string>>();
                foreach (string fName in catFamilies)
                {
                    // This collector runs again for every family and returns every FamilySymbol
                    // type in the document; only the next filter narrows the list to the current
                    // family.
                    List<FamilySymbol> firstFilter = new FilteredElementCollector(
                            _doc).OfClass(typeof(FamilySymbol))
                        .WhereElementIsElementType()
                        .Cast<FamilySymbol>().ToList();
                    List<FamilySymbol> famTypes = firstFilter
                        .Where(x => x.FamilyName == fName)
                        .ToList();
                    // The FamilyTypesNames field is overwritten on each pass and ends up holding
                    // the last family's names. The dictionary stores its own copy, so later
                    // reassignments of the field don't change stored entries.
                    FamilyTypesNames =
                        famTypes.Select(x => x.Name).ToList();
                    // If two families in the category share a name, only the first entry is kept.
                    // Both would list the same types anyway, since matching is by family name.
                    if (!FamTypeDic.TryGetValue(fName, out _))
                    {
                        FamTypeDic.Add(fName,
                            new List<string>(FamilyTypesNames));
                    }
                }

                Categ_Family_FTypes.Add(categ, FamTypeDic);
            }

            // Text defaults and combo boxes are set only after every category has been added to
            // Categ_Family_FTypes.
            PopulateTextBoxes();
            PopulateComboBox();
        }

        /// <summary>
        /// Sets the default check states, independently of the document data.
        /// CustomOpeningTypechkBox is explicitly unchecked rather than left at its prior state.
        /// </summary>
        private void PopulateCheckBoxesAndRadioButtons()
        {
            Main_Roof_BackRdo.IsChecked = true;
            Rafter_To_Knee_Corner.IsChecked = true;
            Between_Rafters.IsChecked = true;
            Between_Columns.IsChecked = true;

            Purlin_Blocking_As_Purlin.IsChecked = true;
            EdgePurlinSameAsPurlin.IsChecked = true;
            Girt_Blocking_As_Girt.IsChecked = true;
            Purlin_Blocking.IsChecked = true;
            Girt_Blocking.IsChecked = true;
            SingleEndRafterRdo.IsChecked = true;
            SingleEndColumnRdo.IsChecked = true;
            SingleMainRafterRdo.IsChecked = true;
            SingleMainColumnRdo.IsChecked = true;
            SingleWindPostRdo.IsChecked = true;
            WindPostToEndGrids.IsChecked = true;

            Girt_Spacing_Precise.IsChecked = true;
            IsHorizontal.IsChecked = true;
            CustomOpeningTypechkBox.IsChecked = false;
        }

        /// <summary>
        /// Project identity fields are cleared to empty, and all other defaults are stored as text,
        /// so any numeric parsing is left to the code that reads these boxes.
        /// </summary>
        private void PopulateTextBoxes()
        {
            Project_Name.Text = "";
            Project_Number.Text = "";
            Project_Address.Text = "";
            Costumer_Name.Text = "";
            Project_Type.Text = "";
            Vermin_Gap.Text = "5";
            Grid_Mark_Offset.Text = "3000";
            End_Wall_Packing.Text = "0";
            Side_Wall_Packing.Text = "0";
            Purlin_End_Gap.Text = "0";
            Girt_End_Gap.Text = "0";
            Origin_Offest_Grid_X.Text = "0";
            Origin_Offest_Grid_Y.Text = "0";
            Origin_Offest_Grid_Z.Text = "0";

            Member_SpacingR_R.Text = "5";
            Member_SpacingR_C.Text = "5";
            Purlin_Blocking_Spacing.Text = "6000";
            Girt_Blocking_Spacing.Text = "6000";

            Purlins_Spacing.Text = "1000";
            Apex_Spacing.Text = "300";
            Top_Purlin_Spacing.Text = "800";
            Bottom_Purlin_Spacing.Text = "800";

            Girt_Spacing.Text = "1000";
            Top_Girt_Spacing.Text = "800";
            Bottom_Girt_Spacing.Text = "200";
            Bottom1_Girt_Spacing.Text = "800";

            Roof_Pitch.Text = "5";
            Knee_Height.Text = "4000";
            Overhang_Front.Text = "0";
            Overhang_Back.Text = "0";

            HeaderHeightTxtBox.Text = "2000";
            RafterPackingtxtBox.Text = "0";
        }

        /// <summary>
        /// Offers the same sorted list of framing families in nine combo boxes, with "00-None"
        /// always present as an option.
        /// </summary>
        private void PopulateBeams()
        {
            if (Categ_Family_FTypes.TryGetValue("Structural Framing",
                    out Dictionary<string, List<string>> dict))
            {
                List<string> beamFamilies = dict.Select(x => x.Key).ToList();
                // "00-None" is added before sorting with the default string comparer, so it lands
                // among the family names by sort order. Example: ["UB", "C-Section"] becomes
                // ["00-None", "C-Section", "UB"]. It is first only if no family name sorts ahead
                // of it.
                beamFamilies.Add("00-None");
                beamFamilies.Sort();

                foreach (string family in beamFamilies)
                {
                    End_Rafter_Family.Items.Add(family);
                    Main_Rafter_Family.Items.Add(family);
                    Purlin_Family.Items.Add(family);
                    Purlin_Blocking_Family.Items.Add(family);
                    Girt_Family.Items.Add(family);
                    Girt_Blocking_Family.Items.Add(family);
                    FramingFamilyCmbox.Items.Add(family);
                    BracingFamilyCmbox.Items.Add(family);
                    Edge_Purlin_Family.Items.Add(family);
                }
            }

            else
            {
                // With no "Structural Framing" entry, each box gets only "00-None", so the index-0
                // selection below still has an item.
                End_Rafter_Family.Items.Add("00-None");
                Main_Rafter_Family.Items.Add("00-None");
                Purlin_Family.Items.Add("00-None");
                Purlin_Blocking_Family.Items.Add("00-None");
                Girt_Family.Items.Add("00-None");
                Girt_Blocking_Family.Items.Add("00-None");
                FramingFamilyCmbox.Items.Add("00-None");
                BracingFamilyCmbox.Items.Add("00-None");
                Edge_Purlin_Family.Items.Add("00-None");
            }

            // Index 0 is valid because every box received at least one item. If a box already held
            // items from an earlier call, index 0 selects that earlier first item.
            End_Rafter_Family.SelectedIndex = 0;
            Main_Rafter_Family.SelectedIndex = 0;
            Purlin_Family.SelectedIndex = 0;
            Purlin_Blocking_Family.SelectedIndex = 0;
            Girt_Family.SelectedIndex = 0;
            Girt_Blocking_Family.SelectedIndex = 0;
            FramingFamilyCmbox.SelectedIndex = 0;
            BracingFamilyCmbox.SelectedIndex = 0;
            Edge_Purlin_Family.SelectedIndex = 0;
        }
        
        /// <summary>
        /// Same pattern as PopulateBeams, using "Structural Columns" and filling the three column
        /// and wind post boxes.
        /// </summary>
        private void PopulateColumns()
        {
            if (Categ_Family_FTypes.TryGetValue("Structural Columns",
                    out Dictionary<string, List<string>> dict))
            {
                List<string> columnFamilies = dict
                    .Select(x => x.Key).ToList();
                // As with beams, the sort decides where "00-None" lands. It is selected at index 0
                // only when no column family name sorts before it.
                columnFamilies.Add("00-None");
                columnFamilies.Sort();

                foreach (string family in columnFamilies)
                {
                    End_Column_Family.Items.Add(family);
                    Main_Column_Family.Items.Add(family);
                    Wind_Post_Family.Items.Add(family);
                }
            }

            else
            {
                End_Column_Family.Items.Add("00-None");
                Main_Column_Family.Items.Add("00-None");
                Wind_Post_Family.Items.Add("00-None");
            }

            End_Column_Family.SelectedIndex = 0;
            Main_Column_Family.SelectedIndex = 0;
            Wind_Post_Family.SelectedIndex = 0;
        }
    }
}
