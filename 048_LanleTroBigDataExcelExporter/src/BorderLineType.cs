using System;

namespace LanleTro.BigDataExcelExporter
{
    /// <summary>
    /// Тип линии
    /// </summary>
    [Serializable]
    public enum BorderLineType
    {
        /// <summary>
        /// Без границ
        /// </summary>
        None = 0,

        /// <summary>
        /// Тонкая
        /// </summary>
        Thin = 1,

        /// <summary>
        /// Толстая
        /// </summary>
        Thick = 2
    }
}
