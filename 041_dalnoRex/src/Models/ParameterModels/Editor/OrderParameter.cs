namespace dalnoRex.Models.ParameterModels.Editor
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Параметр для установки нового порядка
    /// </summary>
    public class OrderParameter
    {
        /// <summary>
        /// Name, tooltip and group are copied at creation; Moved compares the copied Group against
        /// the wrapper's current one.
        /// </summary>
        public OrderParameter(FamilyParameterWrapper familyParameterWrapper)
        {
            FamilyParameterWrapper = familyParameterWrapper;
            Name = familyParameterWrapper.Name;
            ToolTip = familyParameterWrapper.ToolTip;
            Group = familyParameterWrapper.Group;
            GroupType = familyParameterWrapper.GroupType;
        }

        /// <summary>
        /// Обертка параметра семейства
        /// </summary>
        public FamilyParameterWrapper FamilyParameterWrapper { get; set; }

        /// <summary>
        /// Имя параметра (для отображения)
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Подсказка - тип и Guid
        /// </summary>
        public string ToolTip { get; }

        /// <summary>
        /// Группа параметра - локализованное имя
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Группа параметра
        /// </summary>
        public ForgeTypeId GroupType { get; set; }

        /// <summary>
        /// Изначальный порядок - необходим для установки нового порядка
        /// </summary>
        public int InitPosition { get; set; }

        /// <summary>
        /// Новый порядок
        /// </summary>
        public int NewPosition { get; set; }

        /// <summary>
        /// Признак того, что положение параметра в диалоге было изменено
        /// </summary>
        public bool Moved => InitPosition != NewPosition || Group != FamilyParameterWrapper.Group;
    }
}
