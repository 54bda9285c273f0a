using CyraVel.Dto.Enums;
using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// News item transfer object
    /// </summary>
    public class NewsItemDto
    {
        /// <summary>
        /// News Id in database
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Время начала показа
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Время окончания показа
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Текст на русском языке
        /// </summary>
        public string NameRu { get; set; }

        /// <summary>
        /// Текст на английском языке
        /// </summary>
        public string NameEn { get; set; }

        /// <summary>
        /// Украинский
        /// </summary>
        public string NameUa { get; set; }

        /// <summary>
        /// Немецкий
        /// </summary>
        public string NameDe { get; set; }

        /// <summary>
        /// Испанский
        /// </summary>
        public string NameEs { get; set; }

        /// <summary>
        /// Китайский
        /// </summary>
        public string NameZh { get; set; }

        /// <summary>
        /// Французский
        /// </summary>
        public string NameFr { get; set; }

        /// <summary>
        /// Португальский
        /// </summary>
        public string NamePt { get; set; }

        /// <summary>
        /// Узбекский
        /// </summary>
        public string NameUz { get; set; }

        /// <summary>
        /// Ссылка
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Продукт для которого показывать новость
        /// </summary>
        public NewsItemScope Scope { get; set; }
    }
}
