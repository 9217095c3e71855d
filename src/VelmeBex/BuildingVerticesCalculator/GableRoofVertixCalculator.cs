using Autodesk.Revit.DB;

namespace VelmeBex.BuildingVerticesCalculator
{
    class GableRoofVertixCalculator
    {
        public GableRoofVertixCalculator()
        {

        }
    }
}
