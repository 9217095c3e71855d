/*
 * Derives from BuildingGenerator and overrides five setup methods with empty bodies, so calling
 * any of them on this type does nothing.
 */
using VelmeBex.RoofGenerator;

namespace VelmeBex.BuildingVerticesCalculator
{
    internal class MonoRoofVertixCalculator : BuildingGenerator
    {
        public override void SetColumns()
        {
        }

        public override void SetGirts()
        {
        }

        public override void SetPurlins()
        {
        }

        public override void SetRafters()
        {
        }

        public override void SetRoof()
        {
        }
    }
}
