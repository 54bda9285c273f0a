namespace dalnoRex.Enums
{
    /// <summary>
    /// Результат попытки добавить функцию на оперрацию
    /// </summary>
    public enum TryAddActionResult
    {
        /// <summary>
        /// Result of adding a function to an operation.
        /// </summary>
        Added,
        NotRecognized,
        RecognizedNotAdded,
        GroupNotRecognized
    }
}
