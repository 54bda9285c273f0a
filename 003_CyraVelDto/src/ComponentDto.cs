using CyraVel.Dto.Enums;

namespace CyraVel.Dto
{
    /// <summary>
    /// Компонент
    /// </summary>
    public class ComponentDto
    {
        /// <summary>
        /// Тип компонента
        /// </summary>
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        public System.Version Version { get; set; }

        /// <summary>
        /// String value
        /// </summary>
        public override string ToString() => $"{ComponentType}: {Version}";
    }
}
