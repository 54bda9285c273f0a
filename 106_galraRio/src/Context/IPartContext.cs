using Autodesk.Revit.UI.Selection;
using galraRio.Enums;

namespace galraRio.Context
{
    /// <summary>
    /// Контекст способа разрезания (настройки панели способа)
    /// </summary>
    public interface IPartContext
    {
        /// <summary>Способ разрезания</summary>
        SplitMethod SplitMethod { get; }

        /// <summary>
        /// Выбор в модели элементов, по которым выполняется разрезание (для способов, которым они нужны)
        /// </summary>
        /// <param name="selection">Выбор текущего документа</param>
        void PickElements(Selection selection);
    }
}
