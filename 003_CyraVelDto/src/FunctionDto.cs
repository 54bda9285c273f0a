using CyraVel.Dto.Enums;
using System.Collections.Generic;

namespace CyraVel.Dto
{
    /// <summary>
    /// Function data transfer object
    /// </summary>
    public class FunctionDto
    {
        /// <summary>
        /// Name of function
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Is function published
        /// </summary>
        public bool IsPublished { get; set; }

        /// <summary>
        /// Product for of function
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Anailable product version
        /// </summary>
        public List<string> AvailProductExternalVersion { get; set; }

        /// <summary>
        /// Цена
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        public System.Version Version { get; set; }

        /// <summary>
        /// Признак включения функции в ленту
        /// </summary>
        public bool CanAddToRibbon { get; set; }

        /// <summary>
        /// Адреса видео о функции
        /// </summary>
        public List<string> VideoUrls { get; set; }

        /// <summary>
        /// Использовать настройки организации
        /// </summary>
        public bool UseOrgSettings { get; set; }
    }
}
