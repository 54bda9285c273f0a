namespace miveNix.WipeOptions
{
    /// <summary>
    /// Род идентификатора <see cref="WipeId"/>
    /// </summary>
    public enum WipeIdKind
    {
        /// <summary>Элемент</summary>
        Element,

        /// <summary>Рабочий набор</summary>
        Workset
    }
}
