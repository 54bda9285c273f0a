namespace mpWood
{
    using norbeRa;

    /// <summary>
    /// Раздел базы данных: деревянные изделия
    /// </summary>
    public class WoodSection : DbSection
    {
        /// <inheritdoc />
        public override string Name => "mpWood";
    }
}
