/*
 * Bounds of a block to merge: rows Top to Bottom and columns Left to Right, all 1-based and
 * inclusive.
 */
using System;

namespace LanleTro.BigDataExcelExporter
{
    /// <summary>
    /// Описание параметров объединяемых ячеек
    /// </summary>
    [Serializable]
    public class MergeCellInfo
    {
        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }
    }
}
