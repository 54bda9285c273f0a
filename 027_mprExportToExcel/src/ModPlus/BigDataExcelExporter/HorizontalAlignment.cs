/*
 * Three horizontal alignment choices, stored as integers 0 to 2 and serializable.
 */
using System;

namespace ModPlus.BigDataExcelExporter
{
    /// <summary>
    /// Horizontal alignment
    /// </summary>
    [Serializable]
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }
}
