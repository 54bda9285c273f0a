using Autodesk.Revit.DB;
using Reinforcement.Common.Models.Intersections;

namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Интерфейс для Advanced элементов
    /// </summary>
    public interface IAdvancedElement
    {
        /// <summary>
        /// Id
        /// </summary>
        ElementId Id { get; }

        /// <summary>
        /// Элемент Revit
        /// </summary>
        Element Element { get; }
        
        /// <summary>
        /// Твердое тело
        /// </summary>
        Solid Solid { get; }

        /// <summary>
        /// Проверка наличия элемента
        /// </summary>
        bool StillExists();

        /// <summary>
        /// Очистка кеша свойств, используемых при анализе
        /// </summary>
        void ClearAnalysisCache();
    }
}
