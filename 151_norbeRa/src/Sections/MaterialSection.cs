namespace mpMaterial
{
    using norbeRa;

    /// <summary>
    /// Раздел базы данных: материалы
    /// </summary>
    public class MaterialSection : DbSection
    {
        /// <inheritdoc />
        public override string Name => "mpMaterial";
    }
}
