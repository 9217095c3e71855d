// Stand-in for Revit's API (RevitAPIUI.dll): the UI application and document this add-in is handed. Not Autodesk's code.
using System;
using Autodesk.Revit.DB;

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
}
