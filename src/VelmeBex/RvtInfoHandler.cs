using System.Security.RightsManagement;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace VelmeBex
{
    internal class RvtInfoHandler
    {
        private readonly VelmeBexDataModel VelmeBexDataModel;

        public RvtInfoHandler(VelmeBexDataModel VelmeBexDataModel)
        {
            this.VelmeBexDataModel = VelmeBexDataModel;
        }
    }
}
