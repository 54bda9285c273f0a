namespace mprInteriorPlanDimensions
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Тип размера для выбора в конфигурации
    /// </summary>
    public class DimensionTypeWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionTypeWrapper"/> class.
        /// </summary>
        /// <param name="dimensionType">Тип размера</param>
        /// <param name="isDefault">Тип линейного размера документа по умолчанию</param>
        public DimensionTypeWrapper(DimensionType dimensionType, bool isDefault)
        {
            DimensionType = dimensionType;
            Name = dimensionType.Name;
            IsDefault = isDefault;
        }

        /// <summary>
        /// Тип размера
        /// </summary>
        public DimensionType DimensionType { get; }

        /// <summary>
        /// Имя типа
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Тип по умолчанию
        /// </summary>
        public bool IsDefault { get; }

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
