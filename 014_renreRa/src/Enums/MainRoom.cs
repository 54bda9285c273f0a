namespace renreRa.Enums
{
    /// <summary>
    /// Способ определения главного помещения при заведении пола в проём
    /// </summary>
    public enum MainRoom
    {
        /// <summary>Помещение, в которое открывается дверь (вход)</summary>
        IfDoorLeadsToEntrance,

        /// <summary>Помещение, из которого ведёт дверь (выход)</summary>
        IfDoorLeadsToExit,
    }
}
