// Stand-in for Revit's API (RevitAPIUI.dll): the UI application and document this add-in is handed. Not Autodesk's code.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal Application(string versionNumber)
        {
            VersionNumber = versionNumber;
        }

        public string VersionNumber { get; }
    }
}

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class UIApplication
    {
        internal UIApplication(UIDocument activeUIDocument, string versionNumber)
        {
            ActiveUIDocument = activeUIDocument;
            Application = new ApplicationServices.Application(versionNumber);
        }

        /// <summary>
        /// This stub always gives IntPtr.Zero, unlike Revit, which gives the handle of its main
        /// window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    /// <summary>Work that Revit runs in its API context when the add-in raises the matching <see cref="ExternalEvent"/>.</summary>
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending
    }

    /// <summary>
    /// Revit calls the handler at its next idle moment after <see cref="Raise"/>. This stand-in has no idle loop:
    /// a raised event stays pending.
    /// </summary>
    public class ExternalEvent
    {
        private bool _pending;

        private ExternalEvent(IExternalEventHandler handler)
        {
        }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            var request = _pending ? ExternalEventRequest.Pending : ExternalEventRequest.Accepted;
            _pending = true;
            return request;
        }
    }

    public enum TaskDialogResult
    {
        Close
    }

    public class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            // This stub only writes the title and instruction to the console, unlike Revit, which
            // shows a modal dialog.
            Console.WriteLine($"{title}: {mainInstruction}");
            return TaskDialogResult.Close;
        }
    }

    public class UIControlledApplication
    {
        /// <summary>
        /// This stub ignores the panel name, unlike Revit, which creates a panel with that name.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string panelName) => new RibbonPanel();
    }

    public class RibbonPanel
    {
        internal RibbonPanel()
        {
        }

        public RibbonItem AddItem(RibbonItemData itemData) => itemData is PushButtonData ? new PushButton() : new RibbonItem();
    }

    public class RibbonItemData
    {
    }

    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// This stub discards every argument, unlike Revit, which keeps them as the button's name,
        /// text, assembly and command class.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
        }
    }

    public class RibbonItem
    {
        internal RibbonItem()
        {
        }

        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public System.Windows.Media.ImageSource ToolTipImage { get; set; }
    }

    public class PushButton : RibbonItem
    {
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }
}
