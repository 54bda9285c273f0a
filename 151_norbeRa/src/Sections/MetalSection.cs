namespace mpMetall
{
    using norbeRa;

    /// <summary>
    /// Раздел базы данных: металлические изделия
    /// </summary>
    public class MetalSection : DbSection
    {
        /// <inheritdoc />
        public override string Name => "mpMetall";
    }
}
