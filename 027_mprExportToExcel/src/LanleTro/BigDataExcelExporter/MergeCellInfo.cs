/*
 * Bounds of one rectangle of cells to merge, as row and column numbers, inclusive on every side.
 */
using System;

namespace LanleTro.BigDataExcelExporter
{
    [Serializable]
    public class MergeCellInfo
    {
        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }
    }
}
