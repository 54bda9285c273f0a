namespace dorsaNix.Utils
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia.Utils;

    /// <summary>
    /// Фильтр выбора помещений для проставления номеров
    /// </summary>
    public class NumeratePickRoomSelectionFilter : ISelectionFilter
    {
        private readonly string _housingParameterName;
        private readonly string _sectionParameterName;
        private readonly string _housing;
        private readonly string _section;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="NumeratePickRoomSelectionFilter"/>.
        /// </summary>
        /// <param name="housingParameterName">Имя параметра для домов</param>
        /// <param name="sectionParameterName">Имя параметра для секций</param>
        /// <param name="housing">Дом</param>
        /// <param name="section">Секция</param>
        public NumeratePickRoomSelectionFilter(
            string housingParameterName, string sectionParameterName, string housing, string section)
        {
            _housingParameterName = housingParameterName;
            _sectionParameterName = sectionParameterName;
            _housing = housing;
            _section = section;
        }

        /// <summary>
        /// Разрешен ли элемент
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public bool AllowElement(Element elem)
        {
            // Only rooms can be picked.
            if (elem is not Room room)
                return false;

            // The house check applies only when both the parameter name and the expected value are
            // non-empty. Otherwise every room passes this check.
            if (!string.IsNullOrEmpty(_housingParameterName) && !string.IsNullOrEmpty(_housing))
            {
                var housingValue = room.GetParameterValueString(_housingParameterName);
                // Exact, case-sensitive comparison: any other value, including a differently cased
                // one, rejects the room.
                if (housingValue != _housing)
                    return false;
            }

            // The section check follows the same rule as the house check and is applied
            // independently, so a room must pass both.
            if (!string.IsNullOrEmpty(_sectionParameterName) && !string.IsNullOrEmpty(_section))
            {
                var sectionValue = room.GetParameterValueString(_sectionParameterName);
                if (sectionValue != _section)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Разрешена ли ссылка
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool AllowReference(Reference reference, XYZ position)
        {
            // References are rejected, so picking works on whole rooms only.
            return false;
        }
    }
}
