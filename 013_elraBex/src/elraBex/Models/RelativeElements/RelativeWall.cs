using Autodesk.Revit.DB;
using ModPlusAPI;

namespace elraBex.Models.RelativeElements
{
    /// <summary>
    /// Описание несущей или разделяющей конструкции в связанном файле
    /// </summary>
    public class RelativeWall : BaseRelativeElement
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="RelativeWall"/>
        /// </summary>
        /// <param name="wall">Экземпляр "Стена"</param>
        /// <param name="revitLinkInstance">Связь</param>
        public RelativeWall(Wall wall, RevitLinkInstance revitLinkInstance)
            : base(wall, revitLinkInstance)
        {
        }
    }
}
