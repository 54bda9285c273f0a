using Autodesk.Revit.DB;

namespace elraBex.Models.RelativeElements
{
    /// <summary>
    /// Описание несущей конструкции в связанном файле
    /// </summary>
    public class RelativeColumn : BaseRelativeElement
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="RelativeColumn"/>
        /// </summary>
        /// <param name="familyInstance">Семейство</param>
        /// <param name="revitLinkInstance">Связь</param>
        public RelativeColumn(FamilyInstance familyInstance, RevitLinkInstance revitLinkInstance)
            : base(familyInstance, revitLinkInstance)
        {
        }
    }
}
