namespace dorsaNix.Enums
{
    /// <summary>
    /// Область поиска элементов: вся модель или текущий вид
    /// </summary>
    public enum ViewOrModel
    {
        /// <summary>Вся модель</summary>
        Model,

        /// <summary>Текущий вид</summary>
        View
    }
}
