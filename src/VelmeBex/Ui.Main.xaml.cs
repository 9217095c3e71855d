/*
 * Runs the main form around one data model. The constructor applies saved settings, fills the
 * form, applies defaults and any model restored from the tracking snapshot, and only then takes
 * the first undo baseline. Later edits are recorded by comparing serialized snapshots of the model
 * after focus loss, toggle clicks and selection changes; undo and redo re-apply a stored snapshot.
 * Changing the length format or the theme redraws the form and rewrites the settings file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using MonitoredUndo;
using VelmeBex.Generation;

namespace VelmeBex
{
    /// <summary>
    /// The main form: project data, grids, openings, cladding and framing choices. Generate hands the model to
    /// <see cref="EventHandlerWithWpfArg"/>, which runs the generator in Revit's API context.
    /// </summary>
    public partial class Ui : Window, INotifyPropertyChanged, ISupportsUndo
    {
        /// <summary>
        /// Per-user settings file holding only the length format and the theme.
        /// </summary>
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelmeBex", "settings.json");

        private readonly Document _doc;
        private readonly EventHandlerWithWpfArg _wpfArgHandler;
        /// <summary>
        /// Category name to family name to type names. AddTypes, PoulateFamilyTypes and
        /// PopulateComboBox read the combo box contents from it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<string>>> Categ_Family_FTypes = new();
        private readonly DesiredModelBuilder _snapshots = new();
        private List<string> CategoriesNames = new();
        private List<string> FamilyTypesNames = new();
        private LengthDisplayFormat _lengthDisplayFormat;
        private VelmeBexDataModel? _pendingGenerationModel;
        private bool _generationPending;
        /// <summary>
        /// Serialized form state at the last recorded step, which the next edit is compared
        /// against. It stays null until the end of the constructor, so changes made during
        /// construction are never recorded.
        /// </summary>
        private string? _undoSnapshot;
        /// <summary>
        /// Set while a snapshot is being applied, so the events that raises don't record new undo
        /// steps.
        /// </summary>
        private bool _restoringUndo;

        public event PropertyChangedEventHandler? PropertyChanged;

        public ObservableCollection<CB_Grid> XGrids { get; } = new();

        public ObservableCollection<CB_Grid> YGrids { get; } = new();

        public ObservableCollection<OpeningAttachment> GridAttachments { get; } = new();

        public Ui(UIApplication uiApplication, EventHandlerWithStringArg stringArgHandler, EventHandlerWithWpfArg wpfArgHandler)
        {
            // The document is null when there is no active document.
            _doc = uiApplication.ActiveUIDocument?.Document;
            _wpfArgHandler = wpfArgHandler;

            // Settings are read before InitializeComponent so the theme preference is set before
            // the window is themed.
            var settings = LoadSettings();
            var savedFormat = LengthFormatService.ParseFormatName(settings.GetValueOrDefault("LengthDisplayFormat"));
            ThemeManager.SetPreference(ThemeManager.ParsePreference(settings.GetValueOrDefault("Theme")));

            DataContext = this;
            InitializeComponent();
            ThemeManager.ApplyToWindow(this);
            Help.RichToolTipService.Enable(this);

            LengthFormatCmbox.ItemsSource = Enum.GetNames(typeof(LengthDisplayFormat));
            LengthFormatCmbox.SelectedItem = savedFormat.ToString();
            ThemeCmbox.ItemsSource = Enum.GetNames(typeof(ThemePreference));
            ThemeCmbox.SelectedItem = ThemeManager.Preference.ToString();

            PopulateCheckBoxesAndRadioButtons();
            PopulateWithData();
            // Defaults are read while the length format still has its default value, and are
            // applied after the saved format is set, so they show in the saved format.
            var defaults = GetVelmeBexDataModel();
            _lengthDisplayFormat = savedFormat;
            ApplyVelmeBexDataModel(defaults);
            // Collection handlers are attached only after the defaults have been applied.
            XGrids.CollectionChanged += ContentCollectionChanged;
            YGrids.CollectionChanged += ContentCollectionChanged;
            TryRestoreFromTrackingSnapshot();

            // The baseline is taken after the tracking restore, so the restored state is the start
            // of the undo history rather than an undoable step.
            _undoSnapshot = _snapshots.SerializeSnapshot(GetVelmeBexDataModel());
            // These routed events bubble up from any control in the window, so one handler covers
            // every input.
            AddHandler(UIElement.LostKeyboardFocusEvent, new RoutedEventHandler((_, _) => RecordFormUndoSnapshot()));
            AddHandler(ToggleButton.ClickEvent, new RoutedEventHandler((_, _) => RecordFormUndoSnapshot()));
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((_, _) => RecordFormUndoSnapshot()));
            var undoRoot = UndoService.Current[GetUndoRoot()];
            // CanExecute follows the undo root's own stacks, so the commands are disabled when
            // there is nothing to undo or redo.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (_, _) => undoRoot.Undo(), (_, e) => e.CanExecute = undoRoot.CanUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (_, _) => undoRoot.Redo(), (_, e) => e.CanExecute = undoRoot.CanRedo));
        }

        public object GetUndoRoot() => this;

        /// <summary>Records the form as it now is, if it changed, as one step that undo and redo restore.</summary>
        private void RecordFormUndoSnapshot()
        {
            if (_restoringUndo || _undoSnapshot == null)
                return;

            string before = _undoSnapshot;
            string after = _snapshots.SerializeSnapshot(GetVelmeBexDataModel());
            // Events that leave the model unchanged, such as focus moving without an edit, record
            // nothing.
            if (after == before)
                return;

            _undoSnapshot = after;
            // The change captures both strings, so undo re-applies the earlier state and redo the
            // later one.
            UndoService.Current[GetUndoRoot()].AddChange(
                new DelegateChange(this, () => RestoreUndoSnapshot(before), () => RestoreUndoSnapshot(after), nameof(Ui)),
                "Form edit");
        }

        private void RestoreUndoSnapshot(string snapshot)
        {
            _restoringUndo = true;
            try
            {
                ApplyVelmeBexDataModel(_snapshots.DeserializeSnapshot(snapshot));
                // After an undo or redo, the restored state becomes the baseline for the next
                // comparison.
                _undoSnapshot = snapshot;
            }
            finally
            {
                _restoringUndo = false;
            }
        }

        internal SystemFamilyTypes GetSystemFamilyTypes()
        {
            // Collects every element type of class T in the document.
            List<T> Types<T>() where T : ElementType =>
                new FilteredElementCollector(_doc).OfClass(typeof(T)).WhereElementIsElementType().Cast<T>().ToList();

            return new SystemFamilyTypes(Types<WallType>(), Types<RoofType>(), Types<GutterType>(), Types<FloorType>(), Types<SlabEdgeType>());
        }

        private void PopulateComboBox()
        {
            PopulateBeams();
            PopulateColumns();
            PopulateDoorsAndWindows();

            AddTypes(Wall_CladdingCmbox, "Walls");
            AddTypes(Roof_CladdingCmbox, "Roofs");
            AddTypes(Skylight_TypeCmbox, "Roofs");
            AddTypes(Gutter_TypeCmbox, "Gutters");
            AddTypes(Slab_TypeCmbox, "Structural Foundations");
            AddTypes(SlabEdge_TypeCmbox, "Slab Edges");

            // All six connection combo boxes get the same sorted family list and select the first
            // item, or nothing when the category is absent.
            var connections = Categ_Family_FTypes.TryGetValue("Structural Connections", out var families)
                ? families.Keys.OrderBy(x => x).ToList()
                : new List<string>();
            foreach (var comboBox in new[] { Apex_plate_Family, Knee_Plate_Family, Base_Plate_Family, Wind_post_Base_Plate_Family, Purlins_End_Connection_Family, Girts_End_Connection_Family })
            {
                connections.ForEach(x => comboBox.Items.Add(x));
                comboBox.SelectedIndex = connections.Count > 0 ? 0 : -1;
            }
        }

        private void AddTypes(ComboBox comboBox, string category)
        {
            if (Categ_Family_FTypes.TryGetValue(category, out var families))
                families.Values.SelectMany(x => x).Distinct().OrderBy(x => x).ToList().ForEach(x => comboBox.Items.Add(x));
            comboBox.SelectedIndex = comboBox.Items.Count > 0 ? 0 : -1;
        }

        private void PoulateFamilyTypes(object sender, ComboBox comboBoxToChange, string category)
        {
            string familyName = ((ComboBox)sender).SelectedItem?.ToString();
            if (familyName != null
                && Categ_Family_FTypes.TryGetValue(category, out var familyTypes)
                && familyTypes.TryGetValue(familyName, out var types))
            {
                types.ForEach(x => comboBoxToChange.Items.Add(x));
            }
        }

        private void FamilyCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender's name picks the type combo box and category to refill; any other sender
            // refills BracingTypeCmbox from Structural Framing.
            var (types, category) = ((ComboBox)sender).Name switch
            {
                nameof(Main_Column_Family) => (Main_Column_Type, "Structural Columns"),
                nameof(End_Column_Family) => (End_Column_Type, "Structural Columns"),
                nameof(Wind_Post_Family) => (Wind_Post_Type, "Structural Columns"),
                nameof(Main_Rafter_Family) => (Main_Rafter_Type, "Structural Framing"),
                nameof(End_Rafter_Family) => (End_Rafter_Type, "Structural Framing"),
                nameof(Purlin_Family) => (Purlin_Type, "Structural Framing"),
                nameof(Girt_Family) => (Girt_Type, "Structural Framing"),
                nameof(Girt_Blocking_Family) => (Girt_Blocking_Type, "Structural Framing"),
                _ => (BracingTypeCmbox, "Structural Framing"),
            };
            types.Items.Clear();
            PoulateFamilyTypes(sender, types, category);
            types.SelectedIndex = 0;
        }

        private void LengthFormatCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var format = LengthFormatService.ParseFormatName(LengthFormatCmbox.SelectedItem as string);
            // IsLoaded skips the selection made in the constructor, and re-picking the current
            // format changes nothing.
            if (!IsLoaded || format == _lengthDisplayFormat)
                return;

            // The model is read under the old format and re-applied under the new one.
            // _restoringUndo keeps this redraw out of the undo history.
            var model = GetVelmeBexDataModel();
            _lengthDisplayFormat = format;
            _restoringUndo = true;
            ApplyVelmeBexDataModel(model);
            _restoringUndo = false;
            SaveSettings();
        }

        private void ThemeCmbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection set in the constructor raises this before the window has loaded;
            // skipping it avoids rewriting the settings with the values just read.
            if (!IsLoaded)
                return;

            ThemeManager.SetPreference(ThemeManager.ParsePreference(ThemeCmbox.SelectedItem as string));
            // The owned windows are refreshed together with this window.
            ThemeManager.RefreshWindows(OwnedWindows.Cast<Window>().Prepend(this).ToArray());
            SaveSettings();
        }

        private void About_Click(object sender, RoutedEventArgs e) => AboutWindow.ShowAbout(this);

        private void Tooltips_Click(object sender, RoutedEventArgs e) => Help.TooltipConfiguratorWindow.ShowOrFocus(this);

        private static Dictionary<string, string> LoadSettings()
        {
            try
            {
                // A missing, unreadable or malformed file, or a null result, all yield an empty
                // dictionary, so the form starts with defaults.
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(SettingsPath)) ?? new();
            }
            catch (Exception)
            {
                return new Dictionary<string, string>();
            }
        }

        private void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            // The whole file is rewritten with both keys each time, from the current field and the
            // theme manager's preference.
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["LengthDisplayFormat"] = _lengthDisplayFormat.ToString(),
                ["Theme"] = ThemeManager.Preference.ToString()
            }));
        }
    }
}
