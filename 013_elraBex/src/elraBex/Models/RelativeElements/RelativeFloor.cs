using Autodesk.Revit.DB;

namespace elraBex.Models.RelativeElements
{
    /// <summary>
    /// Описание несущей или разделяющей конструкции в связанном файле
    /// </summary>
    public class RelativeFloor : BaseRelativeElement
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="RelativeFloor"/>
        /// </summary>
        /// <param name="floor">Экземпляр "Перекрытие"</param>
        /// <param name="revitLinkInstance">Связь</param>
        public RelativeFloor(Floor floor, RevitLinkInstance revitLinkInstance)
            : base(floor, revitLinkInstance)
        {
        }
    }
}
