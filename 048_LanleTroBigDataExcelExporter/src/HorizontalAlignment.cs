using System;

namespace LanleTro.BigDataExcelExporter
{
    /// <summary>
    /// Расположение по горизонтали
    /// </summary>
    [Serializable]
    public enum HorizontalAlignment
    {
        /// <summary>
        /// По левому краю ячейки
        /// </summary>
        Left,

        /// <summary>
        /// По центру ячейки
        /// </summary>
        Center,
       
        /// <summary>
        /// По правому краю ячейки
        /// </summary>
        Right
    }
}
