/*
 * Picks a light or dark palette from the stored preference, or from the Windows registry when the
 * preference is System. It merges the matching theme dictionary, plus the controls dictionary if
 * the window lacks it, into a window's resources, then sets the window's background and
 * foreground. ApplyToWindow is the entry point and subscribes to system preference events the
 * first time it runs, so later OS theme changes reapply to every open application window. The
 * static fields are shared by all windows, and the brush properties read resources from open
 * windows before falling back to built-in colors.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VelmeBex
{
    /// <summary>
    /// Applies a light/dark palette to plain WPF windows. Colors come from
    /// Themes/Light.xaml and Themes/Dark.xaml, overlaid onto each window's resources.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Holds the palette of the most recent successful apply, not a per-window value; the brush
        /// fallbacks read it.
        /// </summary>
        private static bool _isDark;
        /// <summary>
        /// Set before subscribing, so a subscription that throws is never retried.
        /// </summary>
        private static bool _hooked;
        private static ThemePreference _preference = ThemePreference.System;

        public static bool IsDark => _isDark;
        public static ThemePreference Preference => _preference;

        /// <summary>
        /// Only stores the value; open windows keep their palette until ApplyToWindow or
        /// RefreshWindows runs again.
        /// </summary>
        public static void SetPreference(ThemePreference preference)
        {
            _preference = preference;
        }

        public static ThemePreference ParsePreference(string value)
        {
            // Case-insensitive parse, so "dark" gives Dark, while null, empty or unrecognised text
            // such as "blue" gives System.
            return Enum.TryParse<ThemePreference>(value, true, out ThemePreference parsed)
                ? parsed
                : ThemePreference.System;
        }

        public static Brush WindowBackgroundBrush
            => ResolveBrush("WindowBackground", System.Windows.Media.Brushes.White);

        public static Brush ControlBorderBrush
            => ResolveBrush("ControlBorder",
                new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xAB, 0xAD, 0xB3)));

        public static Brush TextForegroundBrush
            => ResolveBrush("TextForeground", System.Windows.Media.Brushes.Black);

        /// <summary>
        /// Applies palette resources plus window background and foreground
        /// to the given window, and hooks system theme changes.
        /// </summary>
        public static void ApplyToWindow(Window? window)
        {
            if (window == null)
            {
                return;
            }

            EnsureSystemHook();
            // Chrome is set only when the dictionaries loaded; on failure the window keeps its
            // previous resources and colors.
            if (ApplyResources(window))
            {
                ApplyWindowChrome(window);
            }
        }

        /// <summary>
        /// Null windows and windows that are not loaded yet are skipped, so calling this early does
        /// nothing for them.
        /// </summary>
        public static void RefreshWindows(params Window?[] windows)
        {
            foreach (Window? window in windows)
            {
                if (window != null && window.IsLoaded)
                {
                    ApplyToWindow(window);
                }
            }
        }

        private static bool ApplyResources(Window window)
        {
            bool isDark = _preference switch
            {
                ThemePreference.Dark => true,
                ThemePreference.Light => false,
                _ => DetectOsDarkMode()
            };

            ResourceDictionary? palette = LoadDictionary(isDark ? "Themes/Dark.xaml" : "Themes/Light.xaml");
            // Matched by path fragment, so a window that already merged Controls.xaml, from XAML
            // or an earlier call, does not get a second copy.
            bool controlsThemeLoaded = window.Resources.MergedDictionaries.Any(
                dictionary => DictionarySourceContains(dictionary, "Themes/Controls.xaml"));
            ResourceDictionary? controlsTheme = controlsThemeLoaded
                ? null
                : LoadDictionary("Themes/Controls.xaml");
            // Returns before anything is removed, so a missing theme file leaves the current
            // palette in place rather than stripping it.
            if (palette == null || (!controlsThemeLoaded && controlsTheme == null))
            {
                return false;
            }

            // Walks backwards so RemoveAt does not shift entries still to be visited; both
            // palettes are removed, so a dark-to-light switch leaves exactly one.
            for (int i = window.Resources.MergedDictionaries.Count - 1; i >= 0; i--)
            {
                ResourceDictionary dictionary = window.Resources.MergedDictionaries[i];
                if (DictionarySourceContains(dictionary, "Themes/Light.xaml")
                    || DictionarySourceContains(dictionary, "Themes/Dark.xaml"))
                {
                    window.Resources.MergedDictionaries.RemoveAt(i);
                }
            }

            if (controlsTheme != null)
            {
                window.Resources.MergedDictionaries.Add(controlsTheme);
            }

            // Added last, so for any key that both the controls theme and the palette define, the
            // palette's value wins the lookup.
            window.Resources.MergedDictionaries.Add(palette);
            _isDark = isDark;
            return true;
        }

        private static ResourceDictionary? LoadDictionary(string relativePath)
        {
            try
            {
                // Pack URI into the assembly's compiled resources; if loading it throws, the
                // file-system fallback is tried instead.
                Uri uri = new($"pack://application:,,,/VelmeBex;component/{relativePath}", UriKind.Absolute);
                return new ResourceDictionary { Source = uri };
            }
            catch
            {
                return LoadFromRelativePath(relativePath);
            }
        }

        private static bool DictionarySourceContains(ResourceDictionary dictionary, string relativePath)
        {
            string source = Uri.UnescapeDataString(dictionary.Source?.OriginalString ?? string.Empty)
                .Replace('\\', '/');
            return source.IndexOf(relativePath, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static ResourceDictionary? LoadFromRelativePath(string relativePath)
        {
            try
            {
                string? assemblyDir = System.IO.Path.GetDirectoryName(typeof(ThemeManager).Assembly.Location);
                if (string.IsNullOrWhiteSpace(assemblyDir))
                {
                    return null;
                }
                // Tries the path beside the assembly first, then the same relative path three
                // directories up.
                string path = System.IO.Path.Combine(assemblyDir, relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar));
                if (!System.IO.File.Exists(path))
                {
                    path = System.IO.Path.Combine(assemblyDir, "..", "..", "..", relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar));
                }
                if (!System.IO.File.Exists(path))
                {
                    return null;
                }
                // The dictionary is loaded from an absolute file URI, so it works without an
                // embedded resource.
                return new ResourceDictionary { Source = new Uri(path, UriKind.Absolute) };
            }
            catch
            {
                return null;
            }
        }

        private static void ApplyWindowChrome(Window window)
        {
            try
            {
                // A resource lookup through the window comes first; the static property is used
                // when the key is absent or is not a Brush.
                window.Background = window.TryFindResource("WindowBackground") as Brush ?? WindowBackgroundBrush;
                window.Foreground = window.TryFindResource("TextForeground") as Brush ?? TextForegroundBrush;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the first Brush found under the key in any open window, in
        /// Application.Current.Windows order. Otherwise it returns a fixed dark color when the last
        /// applied palette was dark, or else the caller's fallback. The dark branch creates a new
        /// brush on every call.
        /// </summary>
        private static Brush ResolveBrush(string key, Brush fallback)
        {
            try
            {
                if (Application.Current != null)
                {
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window.TryFindResource(key) is Brush brush)
                        {
                            return brush;
                        }
                    }
                }
            }
            catch
            {
            }

            if (_isDark)
            {
                return key switch
                {
                    "WindowBackground" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1E, 0x1E, 0x1E)),
                    "ControlBorder" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3F, 0x3F, 0x46)),
                    "TextForeground" => new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF1, 0xF1, 0xF1)),
                    _ => fallback
                };
            }

            return fallback;
        }

        public static bool DetectOsDarkMode()
        {
            try
            {
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
                object? value = key?.GetValue("AppsUseLightTheme");
                // An AppsUseLightTheme value of 0 means dark; a missing key, a non-integer value
                // or any exception reports light.
                if (value is int i)
                {
                    return i == 0;
                }
            }
            catch
            {
            }

            return false;
        }

        private static void EnsureSystemHook()
        {
            if (_hooked)
            {
                return;
            }

            _hooked = true;
            try
            {
                SystemEvents.UserPreferenceChanged += (_, e) =>
                {
                    // Only general, color and visual-style changes trigger a re-theme; all other
                    // categories are ignored.
                    if (e.Category != UserPreferenceCategory.General
                        && e.Category != UserPreferenceCategory.Color
                        && e.Category != UserPreferenceCategory.VisualStyle)
                    {
                        return;
                    }

                    // BeginInvoke queues the reapply on the application's dispatcher, where window
                    // resources can be changed.
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The application may have shut down between queueing and running, so the
                        // check is repeated.
                        if (Application.Current == null)
                        {
                            return;
                        }
                        foreach (Window window in Application.Current.Windows)
                        {
                            // ApplyToWindow re-reads the preference, so with a fixed Light or Dark
                            // preference the same palette is simply reapplied.
                            ApplyToWindow(window);
                        }
                    }));
                };
            }
            catch
            {
            }
        }
    }
}
