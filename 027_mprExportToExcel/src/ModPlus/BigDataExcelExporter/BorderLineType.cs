using System;

namespace ModPlus.BigDataExcelExporter
{
    /// <summary>
    /// Border line type
    /// </summary>
    [Serializable]
    public enum BorderLineType
    {
        /// <summary>
        /// Values are set explicitly so serialized data stays stable.
        /// </summary>
        None = 0,
        Thin = 1,
        Thick = 2,
    }
}
