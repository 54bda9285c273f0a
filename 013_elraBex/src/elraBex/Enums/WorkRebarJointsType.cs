using System.Xml.Serialization;

namespace elraBex.Enums
{
    /// <summary>
    /// Тип соединения арматурных стержней
    /// </summary>
    public enum WorkRebarJointsType
    {
        /// <summary>
        /// Не указан -> определяется в зависимости от типа арматурного стержня
        /// </summary>
        [XmlEnum]
        None = 0,

        /// <summary>
        /// Под нахлест
        /// </summary>
        [XmlEnum]
        Straight = 1
    }
}
