namespace dorsaNix.Enums
{
    /// <summary>
    /// Точность округления площади
    /// </summary>
    public enum RoundType
    {
        /// <summary>До целых</summary>
        Integer,

        /// <summary>До десятых (0.1)</summary>
        Dozens,

        /// <summary>До 0.5</summary>
        Dozens5,

        /// <summary>До сотых (0.01)</summary>
        Hundreds,

        /// <summary>До 0.05</summary>
        Hundreds5,

        /// <summary>До тысячных (0.001)</summary>
        Thousands,

        /// <summary>До 0.005</summary>
        Thousands5,

        /// <summary>До 0.0001</summary>
        TenThousands,

        /// <summary>До 0.0005</summary>
        TenThousands5,

        /// <summary>До 0.00001</summary>
        HundredThousands,

        /// <summary>До 0.00005</summary>
        HundredThousands5
    }
}
