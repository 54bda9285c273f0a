using Autodesk.Revit.DB;

namespace mprMEPAlign.Models
{
    /// <summary>
    /// Обёртка MEP элемента для упрощенной работы в коде
    /// </summary>
    public interface IMepElement
    {
        /// <summary>
        /// Основной элемент
        /// </summary>
        Element Element { get; }
        
        /// <summary>
        /// Свойство указывает является ли конструкция вертикальной
        /// </summary>
        bool IsVertical { get; }
        
        /// <summary>
        /// Направление конструкции
        /// </summary>
        XYZ Direction { get; }

        /// <summary>
        /// Метод возвращает коннектор
        /// </summary>
        Connector GetConnector();

        /// <summary>
        /// Координаты середины конструкции
        /// </summary>
        XYZ GetMidPoint();
    }
}
