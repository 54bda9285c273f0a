namespace mprSheetCopy.Enums
{
    /// <summary>
    /// Name for saved settings
    /// </summary>
    public enum NumberingSettingName
    {
        /// <summary>
        /// Keys under which numbering settings are saved.
        /// </summary>
        NotUseNumeric,
        SeparateNumbering,
        NumberingSeparator,
        TryFindExistingNumbering,
        CreateSheetNameAddPosition
    }
}
