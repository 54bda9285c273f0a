namespace evtaFen.Enum
{
    /// <summary>
    /// Состояние результата типа: новое значение параметра результата отличается от записанного или нет
    /// </summary>
    public enum TypeStatus
    {
        /// <summary>Изменений нет</summary>
        NoChanges,

        /// <summary>Есть изменения, тип будет обновлен</summary>
        HasChangesAndWillBeUpdated,

        /// <summary>Есть изменения, тип не будет обновлен</summary>
        HasChangesAndNotBeUpdated
    }
}
