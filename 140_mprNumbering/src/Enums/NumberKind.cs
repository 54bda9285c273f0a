namespace mprNumbering.Enums
{
    /// <summary>
    /// Вид номера
    /// </summary>
    public enum NumberKind
    {
        /// <summary>Простой</summary>
        Simple,

        /// <summary>Составной (по маске)</summary>
        Composite,
    }
}
