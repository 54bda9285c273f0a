namespace dalnoRex.Models.ParameterModels.Editor
{
    using System.Collections.Generic;
    using ViewModels;

    /// <summary>
    /// Страндартные типы (текущие и импортируемые) для отображения их в диалоге WPF + для связывания
    /// </summary>
    public class TypeMapItem
    {
        /// <summary>
        /// ImportFamilyType starts null, meaning a new type is to be created unless one is chosen.
        /// </summary>
        public TypeMapItem(FamilyTypeWrapper currentFamilyType, List<FamilyTypeWrapper> importFamilyTypes)
        {
            CurrentFamilyType = currentFamilyType;
            ImportFamilyTypes = importFamilyTypes;
        }

        /// <summary>
        /// Тип семейства  - стандартный
        /// </summary>
        public FamilyTypeWrapper CurrentFamilyType { get; }

        /// <summary>
        /// Список типов семейства из выгружаемого файла для возможности выбора одного
        /// </summary>
        public List<FamilyTypeWrapper> ImportFamilyTypes { get; }

        /// <summary>
        /// Выбранный тип из файла для назначения значений - null - если нет такого типа - необходимо создать новый
        /// </summary>
        public FamilyTypeWrapper ImportFamilyType { get; set; }
    }
}
