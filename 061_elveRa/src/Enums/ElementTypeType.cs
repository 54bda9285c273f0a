namespace elveRa.Enums
{
    /// <summary>
    /// Тип <see cref="Autodesk.Revit.DB.ElementType"/>
    /// </summary>
    public enum ElementTypeType
    {
        /// <summary>
        /// Тип задается в основных настройках или используется стандартный
        /// </summary>
        SetByMainConfiguration,
        
        /// <summary>
        /// Тип, выбранный в окне
        /// </summary>
        Revit
    }
}
