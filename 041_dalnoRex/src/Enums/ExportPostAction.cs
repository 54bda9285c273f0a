namespace dalnoRex.Enums
{
    /// <summary>
    /// Действие после сохранения файла
    /// </summary>
    public enum ExportPostAction
    {
        /// <summary>
        /// What happens after a file is saved.
        /// </summary>
        Nothing,
        OpenFolder,
        OpenFile,
        AskToOpenFolder
    }
}
