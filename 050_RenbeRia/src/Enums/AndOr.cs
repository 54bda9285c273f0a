namespace RenbeRia.Enums
{
    /// <summary>
    /// Сочетание условий
    /// </summary>
    public enum AndOr
    {
        /// <summary>Все условия (И)</summary>
        And,

        /// <summary>Любое из условий (ИЛИ)</summary>
        Or
    }
}
