namespace mpProductInsert.Enums
{
    /// <summary>
    /// Определяет вариант открытия окна редактирования
    /// </summary>
    public enum ProductInsertWindowVariant
    {
        /// <summary>
        /// Окно открыто для добавления нового элемента
        /// </summary>
        AddNew,

        /// <summary>
        /// Окно открыто для отображения информации о выбранном в базе данных элементе
        /// </summary>
        ShowData
    }
}
