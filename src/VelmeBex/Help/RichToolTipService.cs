/*
 * Attaches catalog tooltips to the named elements of registered windows. Enable registers a window
 * once, loads the catalog on first use, and applies it immediately and again when the window has
 * loaded. Apply walks the logical and visual trees, groups elements by name, and looks up content
 * for each name. Each tooltip it builds carries a marker Tag, so a later Apply clears only the
 * tooltips this service created. A tooltip's media is added by a timer that starts when the
 * tooltip opens, and it is released again when the tooltip closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VelmeBex.Help
{
    /// <summary>
    /// Gives the named elements of a window the rich tooltips of the tooltip catalog:
    /// title, description and icon after the hover delay, then the media after the reveal delay.
    /// </summary>
    public static class RichToolTipService
    {
        /// <summary>
        /// Windows that currently receive tooltips. A window is removed when it closes, so Reload
        /// never touches a closed window.
        /// </summary>
        private static readonly List<Window> _windows = new List<Window>();
        /// <summary>
        /// Marker stored in the Tag of every tooltip built here. It lets Apply remove its own
        /// tooltips without touching tooltips set in XAML or by other code.
        /// </summary>
        private static readonly object RichToolTipTag = new object();
        /// <summary>
        /// Shared by all windows. It is loaded by the first Enable and replaced by Reload.
        /// </summary>
        private static TooltipCatalog _catalog;

        public static void Enable(Window window)
        {
            // A second Enable for the same window returns here, so the Closed and Loaded handlers
            // are never attached twice.
            if (window == null || _windows.Contains(window))
            {
                return;
            }

            _catalog = _catalog ?? TooltipCatalogStore.Load();
            _windows.Add(window);
            window.Closed += delegate { _windows.Remove(window); };
            window.Loaded += delegate { Apply(window); };
            // Applied now and again on Loaded, because template-generated visual children only
            // exist once the window has been built.
            Apply(window);
        }

        /// <summary>Reloads the catalog and re-applies it to every enabled window.</summary>
        public static void Reload()
        {
            _catalog = TooltipCatalogStore.Load();
            foreach (Window window in _windows.ToList())
            {
                Apply(window);
            }
        }

        private static void Apply(Window window)
        {
            // Names are keyed ignoring case, and each key holds a list because the same name can
            // occur several times, for example inside repeated templates.
            var elements = new Dictionary<string, List<FrameworkElement>>(StringComparer.OrdinalIgnoreCase);
            // An element can be reachable through both the logical and the visual tree, so the
            // shared set makes sure each node is visited once.
            Collect(window, elements, new HashSet<DependencyObject>());

            foreach (var pair in elements)
            {
                TooltipContent content = Find(pair.Key);
                foreach (FrameworkElement element in pair.Value)
                {
                    if (content != null)
                    {
                        element.ToolTip = Build(content);
                        // The hover delay comes from the catalog. A show duration of int.MaxValue
                        // keeps the tip open for as long as the pointer stays on the element.
                        ToolTipService.SetInitialShowDelay(element, _catalog.GetClampedHoverDelayMs());
                        ToolTipService.SetShowDuration(element, int.MaxValue);
                    }
                    else if (element.ToolTip is ToolTip tip && tip.Tag == RichToolTipTag)
                    {
                        // A name with no catalog content keeps any foreign tooltip; only a tooltip
                        // carrying the marker is cleared.
                        element.ClearValue(FrameworkElement.ToolTipProperty);
                    }
                }
            }
        }

        private static void Collect(DependencyObject node, Dictionary<string, List<FrameworkElement>> elements, HashSet<DependencyObject> seen)
        {
            if (!seen.Add(node))
            {
                return;
            }

            if (node is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
            {
                if (!elements.TryGetValue(element.Name, out var list))
                {
                    elements[element.Name] = list = new List<FrameworkElement>();
                }

                list.Add(element);
            }

            // Logical children can include plain content such as strings, which OfType drops.
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>())
            {
                Collect(child, elements, seen);
            }

            if (node is Visual)
            {
                int count = VisualTreeHelper.GetChildrenCount(node);
                for (int i = 0; i < count; i++)
                {
                    Collect(VisualTreeHelper.GetChild(node, i), elements, seen);
                }
            }
        }

        /// <summary>
        /// Lookup order is an exact entry key, then the first entry whose AlsoApplyTo lists the
        /// name (ignoring case), then the defaults. For example, "SaveBtn" with no entry of its own
        /// but listed in entry X's AlsoApplyTo gets X's content. Null means the element gets no
        /// rich tooltip.
        /// </summary>
        private static TooltipContent Find(string name)
        {
            if (_catalog.Entries.TryGetValue(name, out TooltipContent content))
            {
                return content;
            }

            content = _catalog.Entries.Values.FirstOrDefault(c => c.AlsoApplyTo != null
                && c.AlsoApplyTo.Contains(name, StringComparer.OrdinalIgnoreCase));
            if (content != null)
            {
                return content;
            }

            return _catalog.Defaults.TryGetValue(name, out content) ? content : null;
        }

        private static ToolTip Build(TooltipContent content)
        {
            var panel = new StackPanel { MaxWidth = 420 };
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            // An icon can be a key into the catalog's Icons, which maps it to media. If the result
            // resolves to a file it is shown as a 16 by 16 image; otherwise non-blank icon text is
            // shown as text.
            string icon = content.Icon ?? string.Empty;
            if (_catalog.Icons.TryGetValue(icon, out string iconMedia))
            {
                icon = iconMedia;
            }

            string iconPath = TooltipCatalogStore.ResolveMediaPath(icon);
            if (iconPath != null)
            {
                header.Children.Add(new Image { Source = LoadBitmap(iconPath), Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0) });
            }
            else if (!string.IsNullOrWhiteSpace(icon))
            {
                header.Children.Add(new TextBlock { Text = icon, Margin = new Thickness(0, 0, 6, 0) });
            }

            header.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(header);
            if (!string.IsNullOrWhiteSpace(content.Description))
            {
                panel.Children.Add(new TextBlock { Text = content.Description, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            }

            var tip = new ToolTip { Content = panel, Tag = RichToolTipTag };
            string mediaPath = TooltipCatalogStore.ResolveMediaPath(content.Media);
            if (mediaPath != null)
            {
                // Media is added only when the path resolves, and it appears after the catalog's
                // reveal delay.
                AddMedia(tip, panel, mediaPath, _catalog.GetClampedMediaRevealDelayMs());
            }

            return tip;
        }

        private static void AddMedia(ToolTip tip, StackPanel panel, string mediaPath, int revealDelayMs)
        {
            string ext = Path.GetExtension(mediaPath).ToLowerInvariant();
            // The extension alone decides the player: these four extensions use a muted
            // MediaElement, and everything else is treated as an image.
            bool video = ext == ".mp4" || ext == ".webm" || ext == ".wmv" || ext == ".avi";
            // The host stays collapsed until the timer fires, so the tip first opens with text
            // only.
            var host = new ContentControl { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 6, 0, 0), MaxHeight = 240 };
            panel.Children.Add(host);

            // Each tooltip has its own timer, started by Opened and stopped by Closed.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(revealDelayMs) };
            AnimatedGifPlayer player = null;
            timer.Tick += delegate
            {
                // Stopping at once makes the tick fire only once per opening.
                timer.Stop();
                try
                {
                    if (video)
                    {
                        var media = new MediaElement { Source = new Uri(mediaPath), LoadedBehavior = MediaState.Manual, IsMuted = true };
                        // Rewinding and playing again on MediaEnded makes the video loop.
                        media.MediaEnded += delegate { media.Position = TimeSpan.Zero; media.Play(); };
                        host.Content = media;
                        media.Play();
                    }
                    else
                    {
                        var image = new Image { Stretch = Stretch.Uniform };
                        player = new AnimatedGifPlayer(image);
                        // A .gif is first tried as an animation. A non-gif file, or a gif the
                        // player can't start, falls back to a still bitmap.
                        if (ext != ".gif" || !player.TryPlay(mediaPath))
                        {
                            image.Source = LoadBitmap(mediaPath);
                        }

                        host.Content = image;
                    }

                    host.Visibility = Visibility.Visible;
                }
                catch (Exception)
                {
                    // Visibility is set only after a successful load, so a failure leaves the host
                    // empty and collapsed.
                    host.Content = null;
                }
            };

            tip.Opened += delegate { timer.Start(); };
            // Closing stops a pending reveal, disposes the gif player, closes the video and
            // collapses the host, so the next opening waits the full delay again.
            tip.Closed += delegate
            {
                timer.Stop();
                player?.Dispose();
                player = null;
                (host.Content as MediaElement)?.Close();
                host.Content = null;
                host.Visibility = Visibility.Collapsed;
            };
        }

        private static BitmapImage LoadBitmap(string path)
        {
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file isn't held open, and Freeze
            // makes the bitmap immutable.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(path, UriKind.Absolute);
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
