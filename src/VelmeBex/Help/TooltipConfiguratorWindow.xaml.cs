/*
 * Lets a user edit tooltip content for the named elements of an owner window and write it back
 * through TooltipCatalogStore. ShowOrFocus keeps a single open instance and asks
 * TooltipConfiguratorPasswordWindow to unlock before creating one. The constructor then loads the
 * catalog and builds one view model per element name or catalog key. Selecting an item fills the
 * editor boxes, edits flow back into the selected view model and refresh the preview, and Save or
 * Save As first fold every view model into the catalog entries, dropping entries whose fields are
 * all blank.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace VelmeBex.Help
{
    public partial class TooltipConfiguratorWindow : Window
    {
        /// <summary>
        /// The window shown by ShowOrFocus; the Closed handler resets it only if it still points at
        /// the closing window.
        /// </summary>
        private static TooltipConfiguratorWindow _openInstance;

        /// <summary>
        /// Wraps this window's native handle so the WinForms folder dialog in SaveAs_Click can take
        /// this window as its owner.
        /// </summary>
        private sealed class FolderDialogOwner : System.Windows.Forms.IWin32Window
        {
            public FolderDialogOwner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
        /// <summary>
        /// Source of element names for LoadItems, walked again on every reload.
        /// </summary>
        private readonly Window _ownerWindow;
        /// <summary>
        /// _allItems holds every view model; _filteredItems is the subset bound to ItemsList and is
        /// rebuilt by ApplyFilter.
        /// </summary>
        private readonly ObservableCollection<TooltipItemViewModel> _allItems = new ObservableCollection<TooltipItemViewModel>();
        private readonly ObservableCollection<TooltipItemViewModel> _filteredItems = new ObservableCollection<TooltipItemViewModel>();
        private TooltipCatalog _catalog;
        /// <summary>
        /// Set while ItemsList_SelectionChanged fills the editor boxes, so Editor_TextChanged
        /// ignores the changes that causes.
        /// </summary>
        private bool _suppressEditorEvents;
        private AnimatedGifPlayer _previewGifPlayer;

        public TooltipConfiguratorWindow(Window ownerWindow)
        {
            _ownerWindow = ownerWindow ?? throw new ArgumentNullException(nameof(ownerWindow));
            _catalog = TooltipCatalogStore.Load();
            InitializeComponent();
            ShowInTaskbar = true;
            ThemeManager.ApplyToWindow(this);
            _previewGifPlayer = new AnimatedGifPlayer(PreviewImage);
            // Dispose releases the preview player once the window is closed; the reference check
            // stops a closing window that is not the registered one from clearing _openInstance.
            Closed += delegate
            {
                _previewGifPlayer?.Dispose();
                _previewGifPlayer = null;
                if (ReferenceEquals(_openInstance, this))
                {
                    _openInstance = null;
                }
            };
            ItemsList.ItemsSource = _filteredItems;
            LoadItems();
            ApplyFilter();
        }

        /// <summary>
        /// A call while a window is open restores and focuses it without asking for the password
        /// again; when TryUnlock returns false no window is created.
        /// </summary>
        public static void ShowOrFocus(Window ownerWindow)
        {
            if (ownerWindow == null)
            {
                throw new ArgumentNullException(nameof(ownerWindow));
            }

            if (_openInstance != null)
            {
                if (_openInstance.WindowState == WindowState.Minimized)
                {
                    _openInstance.WindowState = WindowState.Normal;
                }

                _openInstance.Activate();
                _openInstance.Focus();
                return;
            }

            if (!TooltipConfiguratorPasswordWindow.TryUnlock(ownerWindow))
            {
                return;
            }

            var window = new TooltipConfiguratorWindow(ownerWindow)
            {
                Owner = ownerWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = true
            };

            _openInstance = window;
            window.Show();
        }

        /// <summary>
        /// Builds a case-insensitive, sorted union of element names from the owner window and keys
        /// already in the catalog, so catalog entries whose element is not found in the window are
        /// still listed. For example, window names {OkButton} and catalog keys {okbutton, Legacy}
        /// give two items, Legacy and OkButton, with OkButton keeping the casing added first.
        /// </summary>
        private void LoadItems()
        {
            _allItems.Clear();

            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in EnumerateNamedElements(_ownerWindow))
            {
                names.Add(name);
            }

            foreach (string key in _catalog.Entries.Keys)
            {
                names.Add(key);
            }

            foreach (string name in names.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
            {
                // A missing key leaves content null; the blank entry made in its place stays out
                // of the catalog until ApplyEditorToCatalog finds a non-blank field in it.
                _catalog.Entries.TryGetValue(name, out var content);
                content = content ?? new TooltipContent();
                _allItems.Add(new TooltipItemViewModel(name, content));
            }
        }

        /// <summary>
        /// Walks both trees because template-generated parts appear only in the visual tree and
        /// some logical children are not in the visual tree; the set keeps one copy of names found
        /// in both.
        /// </summary>
        private static IEnumerable<string> EnumerateNamedElements(DependencyObject root)
        {
            var results = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            WalkLogical(root, results);
            WalkVisual(root, results);
            return results;
        }

        private static void WalkLogical(DependencyObject node, HashSet<string> results)
        {
            if (node is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
            {
                results.Add(element.Name);
            }

            // Logical children can be plain objects such as strings, so only DependencyObjects are
            // walked.
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>())
            {
                WalkLogical(child, results);
            }
        }

        private static void WalkVisual(DependencyObject node, HashSet<string> results)
        {
            if (node is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
            {
                results.Add(element.Name);
            }

            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                WalkVisual(System.Windows.Media.VisualTreeHelper.GetChild(node, i), results);
            }
        }

        /// <summary>
        /// Keeps items whose id, display name or title contains the trimmed query, ignoring case; a
        /// blank query keeps every item, so "save" matches an id "SaveButton".
        /// </summary>
        private void ApplyFilter()
        {
            string q = (SearchBox.Text ?? string.Empty).Trim();
            _filteredItems.Clear();
            foreach (var item in _allItems)
            {
                if (string.IsNullOrWhiteSpace(q)
                    || item.Id.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || item.DisplayName.Contains(q, StringComparison.OrdinalIgnoreCase)
                    || item.Title.Contains(q, StringComparison.OrdinalIgnoreCase))
                {
                    _filteredItems.Add(item);
                }
            }
        }

        private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ApplyFilter();
        }

        private void ItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection the boxes keep their last text.
            TooltipItemViewModel item = ItemsList.SelectedItem as TooltipItemViewModel;
            if (item == null)
            {
                return;
            }

            // Each Text assignment can raise TextChanged; without the flag, the first assignment
            // would copy the still-old Description, Icon and Media boxes into the newly selected
            // item.
            _suppressEditorEvents = true;
            // The id is shown but never read back, so nothing in this window changes an item's Id.
            ElementIdBox.Text = item.Id;
            TitleBox.Text = item.Title;
            DescriptionBox.Text = item.Description;
            IconBox.Text = item.Icon;
            MediaBox.Text = item.Media;
            AlsoApplyToBox.Text = string.Join(", ", item.AlsoApplyTo);
            _suppressEditorEvents = false;
            // Needed here because the Editor_TextChanged calls that normally refresh the preview
            // were suppressed.
            UpdatePreview();
        }

        /// <summary>
        /// Copies every editor box into the selected view model on any change, so edits survive a
        /// change of selection; they reach the catalog only through ApplyEditorToCatalog.
        /// </summary>
        private void Editor_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_suppressEditorEvents)
            {
                return;
            }

            TooltipItemViewModel item = ItemsList.SelectedItem as TooltipItemViewModel;
            if (item == null)
            {
                return;
            }

            item.Title = TitleBox.Text ?? string.Empty;
            item.Description = DescriptionBox.Text ?? string.Empty;
            item.Icon = IconBox.Text ?? string.Empty;
            item.Media = MediaBox.Text ?? string.Empty;
            item.AlsoApplyTo = SplitNames(AlsoApplyToBox.Text);
            UpdatePreview();
        }

        /// <summary>
        /// Builds the preview from the box contents rather than the view model, clearing the
        /// previous image first so an early return or failure leaves no stale picture. Video files
        /// are only reported as ready, and a GIF falls back to a still image when TryPlay returns
        /// false.
        /// </summary>
        private void UpdatePreview()
        {
            PreviewTitle.Text = TitleBox.Text ?? string.Empty;
            PreviewDescription.Text = DescriptionBox.Text ?? string.Empty;
            _previewGifPlayer?.Stop();
            PreviewImage.Source = null;

            string media = MediaBox.Text?.Trim();
            if (string.IsNullOrWhiteSpace(media))
            {
                PreviewMediaStatus.Text = "No media assigned.";
                return;
            }

            string resolved = TooltipCatalogStore.ResolveMediaPath(media);
            if (resolved == null)
            {
                PreviewMediaStatus.Text = "Media not found: " + media;
                return;
            }

            // Lower-casing makes the extension checks ignore case, so "CLIP.MP4" counts as video.
            string ext = System.IO.Path.GetExtension(resolved).ToLowerInvariant();
            if (ext == ".mp4" || ext == ".webm" || ext == ".wmv" || ext == ".avi")
            {
                PreviewMediaStatus.Text = "Video ready: " + System.IO.Path.GetFileName(resolved);
                return;
            }

            try
            {
                if (ext == ".gif" && _previewGifPlayer != null && _previewGifPlayer.TryPlay(resolved))
                {
                    PreviewMediaStatus.Text = "Animated GIF: " + System.IO.Path.GetFileName(resolved);
                    return;
                }

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open after
                // loading; Freeze makes the bitmap read-only.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(resolved, UriKind.Absolute);
                image.EndInit();
                image.Freeze();
                PreviewImage.Source = image;
                PreviewMediaStatus.Text = System.IO.Path.GetFileName(resolved);
            }
            catch (Exception ex)
            {
                PreviewMediaStatus.Text = "Could not preview media: " + ex.Message;
            }
        }

        /// <summary>
        /// The chosen file goes through CopyMediaToPlugin and the box receives the value it
        /// returns, not the picked path; the explicit Editor_TextChanged call then writes that
        /// value into the selected item and refreshes the preview.
        /// </summary>
        private void BrowseMedia_Click(object sender, RoutedEventArgs e)
        {
            TooltipItemViewModel item = ItemsList.SelectedItem as TooltipItemViewModel;
            if (item == null)
            {
                MessageBox.Show(this, "Select an element first.", "Tooltip Configurator", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Select tooltip media",
                Filter = "Media files|*.png;*.jpg;*.jpeg;*.gif;*.mp4;*.webm;*.wmv|All files|*.*"
            };

            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                MediaBox.Text = TooltipCatalogStore.CopyMediaToPlugin(dialog.FileName);
                Editor_TextChanged(sender, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Tooltip Configurator", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// With no selection the box is still cleared, but Editor_TextChanged returns before
        /// touching any item.
        /// </summary>
        private void ClearMedia_Click(object sender, RoutedEventArgs e)
        {
            MediaBox.Text = string.Empty;
            Editor_TextChanged(sender, null);
        }

        /// <summary>
        /// Editor text is folded into the catalog, the catalog is saved, and only then is
        /// RichToolTipService reloaded so live tooltips read the saved data. The message takes a
        /// warning icon when SourceCatalogPath is blank, and any exception from these steps is
        /// shown as an error.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplyEditorToCatalog();
                TooltipCatalogStore.SaveDevelopmentCatalog(_catalog);
                RichToolTipService.Reload();
                string sourcePath = TooltipCatalogStore.SourceCatalogPath;
                string msg = $"Saved {_catalog.Entries.Count} tooltip entries.{Environment.NewLine}{Environment.NewLine}";
                if (!string.IsNullOrWhiteSpace(sourcePath))
                {
                    msg += $"Source (ships with next build):{Environment.NewLine}{sourcePath}{Environment.NewLine}{Environment.NewLine}";
                }
                else
                {
                    msg += "Source Help folder was not found, so the repo catalog was not updated." + Environment.NewLine
                        + "Rebuild the plugin (writes Help\\source-help.path) or set VELMEBEX_SOURCE_HELP." + Environment.NewLine + Environment.NewLine;
                }

                msg += $"Also saved:{Environment.NewLine}{TooltipCatalogStore.InstalledCatalogPath}{Environment.NewLine}{TooltipCatalogStore.LocalAppDataCatalogPath}";

                MessageBox.Show(
                    this,
                    msg,
                    "Tooltip Configurator",
                    MessageBoxButton.OK,
                    string.IsNullOrWhiteSpace(sourcePath) ? MessageBoxImage.Warning : MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Tooltip Configurator", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The editor is folded into the in-memory catalog before the dialog opens, so the catalog
        /// holds the current edits even if the export is cancelled. The dialog starts in the source
        /// Help folder when it exists, otherwise in the installed one.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplyEditorToCatalog();
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.Description = "Select a folder to export tooltips.json and the Media folder";
                    dialog.ShowNewFolderButton = true;

                    string repoHelp = TooltipCatalogStore.SourceHelpDirectory;
                    if (!string.IsNullOrWhiteSpace(repoHelp) && Directory.Exists(repoHelp))
                    {
                        dialog.SelectedPath = repoHelp;
                    }
                    else if (Directory.Exists(TooltipCatalogStore.InstalledHelpDirectory))
                    {
                        dialog.SelectedPath = TooltipCatalogStore.InstalledHelpDirectory;
                    }

                    var owner = new FolderDialogOwner(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                    if (dialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    string selectedPath = dialog.SelectedPath;
                    if (string.IsNullOrWhiteSpace(selectedPath))
                    {
                        return;
                    }

                    // Returns the JSON path, the media folder and the media file count used in the
                    // summary.
                    var (jsonPath, mediaDir, mediaCount) = TooltipCatalogStore.ExportCatalogBundle(_catalog, selectedPath);
                    MessageBox.Show(
                        this,
                        $"Exported {_catalog.Entries.Count} tooltip entries and {mediaCount} media file(s) to:{Environment.NewLine}{jsonPath}{Environment.NewLine}{mediaDir}",
                        "Tooltip Configurator",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Tooltip Configurator", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Commits the editor boxes first so the selected item matches them. Each view model then
        /// replaces its catalog entry with a trimmed copy or, when all five fields are blank,
        /// removes it; a title of only spaces with nothing else set removes the key. LoadItems
        /// makes one view model per catalog key, so every entry is visited.
        /// </summary>
        private void ApplyEditorToCatalog()
        {
            CommitCurrentEditor();

            foreach (var item in _allItems)
            {
                bool empty = string.IsNullOrWhiteSpace(item.Title)
                    && string.IsNullOrWhiteSpace(item.Description)
                    && string.IsNullOrWhiteSpace(item.Media)
                    && item.AlsoApplyTo.Count == 0
                    && string.IsNullOrWhiteSpace(item.Icon);

                if (empty)
                {
                    _catalog.Entries.Remove(item.Id);
                }
                else
                {
                    // ToContent copies the list, so later edits to the view model leave the stored
                    // entry unchanged.
                    _catalog.Entries[item.Id] = item.ToContent();
                }
            }
        }

        /// <summary>
        /// Discards unsaved edits by reloading the catalog from the store and rebuilding the items,
        /// then reloads the live tooltips.
        /// </summary>
        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            _catalog = TooltipCatalogStore.Load();
            LoadItems();
            ApplyFilter();
            RichToolTipService.Reload();
            UpdatePreview();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Same copy as Editor_TextChanged, without the suppress check or a preview refresh.
        /// </summary>
        private void CommitCurrentEditor()
        {
            TooltipItemViewModel item = ItemsList.SelectedItem as TooltipItemViewModel;
            if (item == null)
            {
                return;
            }

            item.Title = TitleBox.Text ?? string.Empty;
            item.Description = DescriptionBox.Text ?? string.Empty;
            item.Icon = IconBox.Text ?? string.Empty;
            item.Media = MediaBox.Text ?? string.Empty;
            item.AlsoApplyTo = SplitNames(AlsoApplyToBox.Text);
        }

        /// <summary>
        /// Splits on commas and semicolons, trims, drops blanks and removes case-insensitive
        /// duplicates keeping the first spelling: "A, b; a,, " gives [A, b]; blank or null text
        /// gives an empty list.
        /// </summary>
        private static List<string> SplitNames(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new List<string>();
            }

            return text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private sealed class TooltipItemViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            public TooltipItemViewModel(string id, TooltipContent content)
            {
                Id = id;
                Title = content.Title ?? string.Empty;
                Description = content.Description ?? string.Empty;
                Icon = content.Icon ?? string.Empty;
                Media = content.Media ?? string.Empty;
                // The list is copied so editing the view model leaves the source TooltipContent
                // unchanged; null fields become empty values.
                AlsoApplyTo = content.AlsoApplyTo?.ToList() ?? new List<string>();
            }

            public string Id { get; }

            /// <summary>
            /// Reads "Id -- Title" when a title is set and just the id otherwise; ApplyFilter also
            /// searches it.
            /// </summary>
            public string DisplayName => string.IsNullOrWhiteSpace(Title)
                ? Id
                : Id + " -- " + Title;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public string Title { get; set; }

            public string Description { get; set; }

            public string Icon { get; set; }

            public string Media { get; set; }

            public List<string> AlsoApplyTo { get; set; }

            /// <summary>
            /// Produces a new entry with trimmed text and its own copy of the list.
            /// </summary>
            public TooltipContent ToContent()
            {
                return new TooltipContent
                {
                    Title = Title?.Trim() ?? string.Empty,
                    Description = Description?.Trim() ?? string.Empty,
                    Icon = Icon?.Trim() ?? string.Empty,
                    Media = Media?.Trim() ?? string.Empty,
                    AlsoApplyTo = AlsoApplyTo?.ToList() ?? new List<string>()
                };
            }
        }
    }
}
