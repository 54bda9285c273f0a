using Autodesk.Revit.DB;

namespace RenbeRia.Models.Internal
{
    /// <summary>
    /// Лист в списке выбора листов
    /// </summary>
    internal class Sheet
    {
        public Sheet(ViewSheet viewSheet)
        {
            Id = viewSheet.Id;
            Name = $"{viewSheet.SheetNumber} - {viewSheet.Name}";
        }

        /// <summary>
        /// Идентификатор листа
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Номер и имя листа
        /// </summary>
        public string Name { get; }
    }
}
