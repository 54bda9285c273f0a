using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// Файл на сервере
    /// </summary>
    public class RemoteFileInfoDto
    {
        /// <summary>
        /// Полное имя файла
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Дата создания файла
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Расширение файла
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Имя файла без пути и расширения
        /// </summary>
        public string NameWithoutExtension { get; set; }
    }
}
