namespace dalnoRex.Enums
{
    /// <summary>
    /// Начальная секция работы с семействами
    /// </summary>
    public enum FamilyStartupSection
    {
        /// <summary>
        /// Section shown first when working with families.
        /// </summary>
        CreateParametersInFamilies,
        EditParametersInFamiles
    }
}
