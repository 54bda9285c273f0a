namespace mpConcrete
{
    using norbeRa;

    /// <summary>
    /// Раздел базы данных: железобетонные изделия
    /// </summary>
    public class ConcreteSection : DbSection
    {
        /// <inheritdoc />
        public override string Name => "mpConcrete";
    }
}
