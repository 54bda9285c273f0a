using Autodesk.Revit.DB;

namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Представляет интерфейс работы с внешним оберткой интересующего категорий элемента
    /// </summary>
    public interface IAdvancedElement
    {
        /// <summary>
        /// Идентификатор элемента
        /// </summary>
        ElementId Id { get; }

        /// <summary>
        /// Элемент армируемой конструкции
        /// </summary>
        Element Element { get; }

        /// <summary>
        /// Получение солида
        /// </summary>
        Solid Solid { get; }

        /// <summary>
        /// Проверка на наличие в документе
        /// </summary>
        /// <returns>true, если элемент существует в документе</returns>
        bool StillExists();

        /// <summary>
        /// Clears whatever analysis results an implementation caches, so the next query has to
        /// recompute them from the current element.
        /// </summary>
        void ClearAnalysisCache();
    }
}
