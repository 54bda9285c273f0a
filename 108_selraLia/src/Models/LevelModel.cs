namespace selraLia.Models
{
    using Autodesk.Revit.DB;
    using Enums;

    /// <summary>
    /// Уровень в списке уровней: уровень модели или условный уровень
    /// </summary>
    public class LevelModel
    {
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Идентификатор уровня модели (для условных уровней - недействительный)
        /// </summary>
        public ElementId LevelId { get; set; }

        /// <summary>
        /// Тип уровня
        /// </summary>
        public LevelType LevelType { get; set; }

        /// <summary>
        /// Уровень можно использовать (есть в модели или условный)
        /// </summary>
        public bool IsValid => LevelType != LevelType.Invalid;
    }
}
