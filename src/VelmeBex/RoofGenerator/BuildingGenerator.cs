namespace VelmeBex.RoofGenerator
{
    /// <summary>Base of the per-roof-shape vertex calculators: each one sets out every part of the shed.</summary>
    internal abstract class BuildingGenerator
    {
        /// <summary>
        /// Every derived calculator must supply all five members; none has a base implementation.
        /// </summary>
        public abstract void SetColumns();
        public abstract void SetGirts();
        public abstract void SetPurlins();
        public abstract void SetRafters();
        public abstract void SetRoof();
    }
}
