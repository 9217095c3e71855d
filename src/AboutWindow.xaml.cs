/*
 * Shows a modal about dialog with the running assembly's version and a support contact, lets the
 * user copy that contact to the clipboard, and closes with a positive dialog result on OK. One
 * two-second dispatcher timer, created in the constructor, hides the copy status message after
 * each copy attempt.
 */
using System;
using System.Reflection;
using System.Windows;

namespace VelmeBex
{
    public partial class AboutWindow : Window
    {
        private readonly System.Windows.Threading.DispatcherTimer _copyStatusTimer;
        private const string SupportEmail = "support@product-support.example";

        public AboutWindow()
        {
            InitializeComponent();

            // Falls back to "1.0" when the assembly name carries no version.
            var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0";
            VersionTextBlock.Text = "Version: " + version;
            SupportEmailTextBlock.Text = SupportEmail;
            ThemeManager.ApplyToWindow(this);
            _copyStatusTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(2)
            };
            _copyStatusTimer.Tick += (_, _) =>
            {
                // Stopping here makes the timer fire once per copy click.
                _copyStatusTimer.Stop();
                CopyStatusTextBlock.Visibility = Visibility.Collapsed;
                CopyStatusTextBlock.Text = string.Empty;
            };
        }

        /// <summary>
        /// Centres on the owner when one is given, otherwise on the screen; ShowDialog blocks until
        /// the window closes.
        /// </summary>
        public static void ShowAbout(Window owner = null)
        {
            var dlg = new AboutWindow();
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            dlg.ShowDialog();
        }

        private void CopyEmailButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(SupportEmail);
                CopyStatusTextBlock.Text = "Copied";
                CopyStatusTextBlock.Visibility = Visibility.Visible;
                // Stopping before starting resets the countdown, so each click gets a full two
                // seconds.
                _copyStatusTimer.Stop();
                _copyStatusTimer.Start();
            }
            catch (Exception)
            {
                // Any exception from the clipboard call becomes a status message rather than
                // propagating.
                CopyStatusTextBlock.Text = "Copy failed";
                CopyStatusTextBlock.Visibility = Visibility.Visible;
                _copyStatusTimer.Stop();
                _copyStatusTimer.Start();
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
