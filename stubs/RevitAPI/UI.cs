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

        public IntPtr MainWindowHandle => IntPtr.Zero;
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; }
    }
}
