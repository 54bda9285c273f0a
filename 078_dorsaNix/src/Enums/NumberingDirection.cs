namespace dorsaNix.Enums
{
    /// <summary>
    /// Направление нумерации квартир на этаже
    /// </summary>
    public enum NumberingDirection
    {
        /// <summary>По часовой стрелке</summary>
        Clockwise,

        /// <summary>Против часовой стрелки</summary>
        Counterclockwise
    }
}
