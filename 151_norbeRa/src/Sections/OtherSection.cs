namespace mpOther
{
    using norbeRa;

    /// <summary>
    /// Раздел базы данных: прочие изделия
    /// </summary>
    public class OtherSection : DbSection
    {
        /// <inheritdoc />
        public override string Name => "mpOther";
    }
}
