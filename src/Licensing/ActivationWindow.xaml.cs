/*
 * Shows a modal WPF dialog where the user enters a license key or starts a trial, and reports
 * whether either attempt produced a license that allows the features. ShowForActivation builds the
 * window and parents it to a WPF owner or to Revit's main window handle. It then blocks on
 * ShowDialog and returns the private _activated flag. Both buttons pass their LicenseCheckResult
 * from LicenseManager.Current to ShowResult, which shows the message. On success, ShowResult sets
 * the flag and disables both buttons.
 */
using System;
using System.Windows;
using VelmeBex.Licensing;
using VelmeBex.Licensing.Models;

namespace VelmeBex
{
    /// <summary>
    /// Asks for a license key (or starts a trial) when no valid license is present.
    /// </summary>
    public partial class ActivationWindow : Window
    {
        private readonly string _revitVersionNumber;
        /// <summary>
        /// Only ShowResult sets this, and only for a result that allows features. It stays false if
        /// the window is closed without success, and that false is what ShowForActivation returns.
        /// </summary>
        private bool _activated;

        public ActivationWindow(string revitVersionNumber)
        {
            InitializeComponent();
            _revitVersionNumber = revitVersionNumber;
            ThemeManager.ApplyToWindow(this);
        }

        /// <summary>
        /// Shows the window modally; true when a license that allows the features was obtained.
        /// </summary>
        public static bool ShowForActivation(IntPtr revitMainWindowHandle, Window owner, string revitVersionNumber)
        {
            var dlg = new ActivationWindow(revitVersionNumber);
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                // With no WPF owner, the native Revit main window handle is used as the parent
                // instead.
                RevitWindowOwner.Attach(dlg, revitMainWindowHandle);
            }

            dlg.ShowDialog();
            // ShowDialog blocks until the window closes, so this flag reflects any successful
            // activation or trial made while it was open.
            return dlg._activated;
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            var licenseKey = LicenseKeyTextBox.Text.Trim();
            if (licenseKey.Length == 0)
            {
                MessageTextBlock.Text = "Enter a license key.";
                return;
            }

            // A blank or whitespace-only email field is sent as null; the trial path below passes
            // the field's raw text instead.
            var email = string.IsNullOrWhiteSpace(EmailTextBox.Text) ? null : EmailTextBox.Text.Trim();
            ShowResult(LicenseManager.Current.Activate(licenseKey, email));
        }

        private void TrialButton_Click(object sender, RoutedEventArgs e)
        {
            ShowResult(LicenseManager.Current.StartTrial(EmailTextBox.Text, revitVersion: _revitVersionNumber));
        }

        private void ShowResult(LicenseCheckResult result)
        {
            MessageTextBlock.Text = result.Message;
            // A failed result only shows its message and leaves both buttons enabled for another
            // try.
            if (result.IsFeatureAllowed)
            {
                _activated = true;
                ActivateButton.IsEnabled = false;
                TrialButton.IsEnabled = false;
                CloseButton.Content = "Continue";
            }
        }
    }
}
