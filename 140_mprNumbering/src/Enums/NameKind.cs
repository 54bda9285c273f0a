namespace mprNumbering.Enums
{
    /// <summary>
    /// Вид параметра имени
    /// </summary>
    public enum NameKind
    {
        /// <summary>Не параметр имени</summary>
        None,

        /// <summary>Имя элемента</summary>
        ElementName,

        /// <summary>Имя типа</summary>
        TypeName,
    }
}
