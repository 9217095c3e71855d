/*
 * Declares a class that has only an empty parameterless constructor and holds no state.
 */
namespace VelmeBex.BuildingVerticesCalculator
{
    class GableRoofVertixCalculator
    {
        public GableRoofVertixCalculator()
        {

        }
    }
}
