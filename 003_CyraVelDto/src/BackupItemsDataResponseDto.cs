using System;
using System.Collections.Generic;

namespace CyraVel.Dto
{
    /// <summary>
    /// Данные о файлах резервных копий
    /// </summary>
    public class BackupItemsDataResponseDto
    {
        /// <summary>
        /// Серверное время
        /// </summary>
        public DateTime ServerDate { get; set; }

        /// <summary>
        /// Файлы
        /// </summary>
        public Dictionary<string, List<RemoteFileInfoDto>> Files { get; set; }
    }
}
