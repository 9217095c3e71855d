/*
 * Adds a ribbon panel and push button when Revit loads the add-in, and opens the main modeless
 * window when ShowForm is called. Startup stores this instance in a public static field and starts
 * licensing, showing a dialog rather than failing if that throws. ShowForm checks the license
 * first, offering activation and rechecking once. It then requires an active document, and either
 * brings an existing loaded window forward or builds a new one with two fresh event handlers. The
 * window reference is the only per-instance state, and OnFormClose clears it so the next call
 * creates a new window.
 */
using System;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VelmeBex.Licensing;
using VelmeBex.Licensing.Models;

namespace VelmeBex
{
    /// <summary>
    /// Implements the Revit IExternalApplication interface. A public
    /// class named "App" that implements this interface must exist in
    /// this DLL in order for Revit to execute the application. The
    /// ExternalApplication applies to all Revit documents.
    /// </summary>
    public class App : IExternalApplication
    {
        // class instance

        public static App ThisApp = null;

        // ModelessForm instance
        private Ui m_MyForm;

        /// <summary>
        /// This method is called by Revit when the external application
        /// is loaded. This happens upon launching Revit.
        /// </summary>
        /// <param name="application">Controlled application is the interface into Revit.</param>

        public Autodesk.Revit.UI.Result OnStartup(Autodesk.Revit.UI.UIControlledApplication application)
        {
            m_MyForm = null; // no dialog needed yet; the command will bring it
            ThisApp = this;  // static accesser for this instance class

            try
            {
                // A licensing failure is reported but does not abort startup, so the ribbon button
                // is still created.
                LicenseManager.Current.Initialize();
            }
            catch (Exception ex)
            {
                TaskDialog.Show("VelmeBex Licensing", "Failed to initialize licensing: " + ex.Message);
            }

            // Add ribbon panel
            RibbonPanel ribbonPanel = application.CreateRibbonPanel("VelmeBex");
            string thisAssemblyPath = Assembly.GetExecutingAssembly().Location;
            // The pack URI resolves the icon from the resources compiled into the VelmeBex
            // assembly.
            var iconButtonImage = new BitmapImage(new Uri("pack://application:,,,/VelmeBex;component/Resources/IconButton.png"));

            // The button gives Revit this assembly's path and the fully qualified class name to
            // run when the button is clicked.
            var buttonData = new Autodesk.Revit.UI.PushButtonData("VelmeBex", "Shed", thisAssemblyPath, "VelmeBex.EntryCommand");
            var pushButton = ribbonPanel.AddItem(buttonData) as PushButton;
            if (pushButton != null)
            {
                pushButton.ToolTip = "Open the VelmeBex shed automation tools.";
                pushButton.LongDescription = "Open VelmeBex to enter project, grid, opening, cladding, and framing data, then preview and generate the corresponding Revit model.";
                pushButton.LargeImage = iconButtonImage;
                pushButton.ToolTipImage = iconButtonImage;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public Autodesk.Revit.UI.Result OnShutdown(Autodesk.Revit.UI.UIControlledApplication application)
        {
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public void ShowForm(UIApplication uiapp)
        {
            LicenseCheckResult status = LicenseManager.Current.EnsureLicensed(false);
            if (!status.IsFeatureAllowed)
            {
                string revitVersion = uiapp.Application?.VersionNumber;
                // When unlicensed, the activation window is offered with Revit's main window
                // handle. Cancelling ends the call silently, and a successful activation is
                // rechecked once before going on.
                bool activated = ActivationWindow.ShowForActivation(
                    uiapp.MainWindowHandle,
                    owner: null,
                    revitVersionNumber: revitVersion);
                if (!activated)
                {
                    return;
                }

                status = LicenseManager.Current.EnsureLicensed(false);
                if (!status.IsFeatureAllowed)
                {
                    // Falls back to a generic message when the license check supplies none.
                    TaskDialog.Show(
                        "VelmeBex Licensing",
                        status.Message ?? "A valid license is required to use VelmeBex.");
                    return;
                }
            }

            Document doc = uiapp.ActiveUIDocument?.Document;
            if (doc == null)
            {
                TaskDialog.Show("VelmeBex", "Open a Revit project or family document before launching VelmeBex.");
                return;
            }
            // Only one window is kept: a loaded window is restored and activated instead of a
            // second being opened.
            if (m_MyForm != null)
            {
                if (m_MyForm.IsLoaded)
                {
                    m_MyForm.WindowState = System.Windows.WindowState.Normal;
                    // Toggling Topmost raises the window above Revit without leaving it pinned on
                    // top.
                    m_MyForm.Topmost = true;
                    m_MyForm.Activate();
                    m_MyForm.Topmost = false;
                    return;
                }

                // A reference to a window that is no longer loaded is dropped so a fresh one is
                // built.
                m_MyForm = null;
            }
            try
            {
                var stringArgHandler = new EventHandlerWithStringArg();
                var wpfArgHandler = new EventHandlerWithWpfArg();
                m_MyForm = new Ui(uiapp, stringArgHandler, wpfArgHandler);
                // Subscribing to Closed lets OnFormClose clear the reference, which allows the
                // next call to create a new window.
                m_MyForm.Closed += OnFormClose;
                m_MyForm.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                m_MyForm.ShowInTaskbar = true;
                // Family documents still open the window, but the title warns that generation
                // needs a project.
                if (doc.IsFamilyDocument)
                {
                    m_MyForm.Title = "VelmeBex Application (Family Editor — use a project for generation)";
                }
                m_MyForm.Show();
                // Bring the new form to the front without keeping it permanently topmost.
                m_MyForm.Topmost = true;
                m_MyForm.Activate();
                m_MyForm.Topmost = false;
            }
            catch (Exception ex)
            {
                // Clearing the field on failure keeps a half-built window from being treated as
                // open next time.
                m_MyForm = null;
                TaskDialog.Show("VelmeBex",
                    "Failed to open VelmeBex: " + ex.Message);
            }
        }

        public void OnFormClose(object sender,
            EventArgs e)
        {
            m_MyForm = null;
        }
    }
}
