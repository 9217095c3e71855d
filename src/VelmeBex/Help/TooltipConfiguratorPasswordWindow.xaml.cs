/*
 * Shows a modal password prompt. TryUnlock reports true only when the typed text equals the
 * configured value exactly.
 */
using System;
using System.Windows;

namespace VelmeBex.Help
{
    /// <summary>
    /// Asks for the tooltip configurator's password, configured in the VELMEBEX_TOOLTIP_PASSWORD
    /// environment variable. With none configured, the configurator stays locked.
    /// </summary>
    public partial class TooltipConfiguratorPasswordWindow : Window
    {
        private const string PasswordVariable = "VELMEBEX_TOOLTIP_PASSWORD";

        public TooltipConfiguratorPasswordWindow()
        {
            InitializeComponent();
            ThemeManager.ApplyToWindow(this);
            // Focus waits for Loaded because the password box can take keyboard focus only once
            // the window is loaded.
            Loaded += delegate { PasswordInput.Focus(); };
        }

        public static bool TryUnlock(Window owner)
        {
            string expected = Environment.GetEnvironmentVariable(PasswordVariable);
            if (string.IsNullOrEmpty(expected))
            {
                MessageBox.Show(owner, "The Tooltip Configurator is locked: no password is configured (" + PasswordVariable + ").",
                    "Tooltip Configurator", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            var window = new TooltipConfiguratorPasswordWindow { Owner = owner };
            // Cancelling or closing the dialog returns false with no message. Ok_Click sets
            // DialogResult, which closes it with true.
            if (window.ShowDialog() != true)
            {
                return false;
            }

            // Ordinal comparison is case-sensitive, so a configured value of Secret does not
            // accept secret.
            if (!string.Equals(window.PasswordInput.Password, expected, StringComparison.Ordinal))
            {
                MessageBox.Show(owner, "Incorrect password.", "Tooltip Configurator", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
