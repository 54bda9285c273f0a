namespace mprSheetCopy.Enums
{
    /// <summary>
    /// Separator between number and new view name
    /// </summary>
    public enum NumberingSeparator
    {
        /// <summary> (ASCII 32)</summary>
        Space,

        /// <summary> (ASCII 46)</summary>
        Dot,

        /// <summary> (ASCII 45)</summary>
        Dash,

        /// <summary> (ASCII 35)</summary>
        Sharp,

        /// <summary> (ASCII 36)</summary>
        DollarSign,

        /// <summary> (ASCII 47)</summary>
        Slash
    }
}
