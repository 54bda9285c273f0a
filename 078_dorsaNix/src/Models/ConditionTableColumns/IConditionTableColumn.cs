using System.Windows.Controls;

namespace dorsaNix.Models.ConditionTableColumns
{
    /// <summary>
    /// Столбец таблицы условий классификации
    /// </summary>
    public interface IConditionTableColumn
    {
        /// <summary>
        /// Полное отображаемое имя столбца (в списке доступных столбцов)
        /// </summary>
        string DisplayFullName { get; }

        /// <summary>
        /// Описание столбца
        /// </summary>
        string Discription { get; }

        /// <summary>
        /// Столбец можно удалить из таблицы
        /// </summary>
        bool CanBeRemoved { get; }

        /// <summary>
        /// Столбец можно добавить в таблицу несколько раз
        /// </summary>
        bool CanBeMultiply { get; }

        /// <summary>
        /// Заголовок
        /// </summary>
        string Caption { get; set; }

        /// <summary>
        /// Имя столбца в таблице данных
        /// </summary>
        string ColumnName { get; set; }

        /// <summary>
        /// Значение по умолчанию для новой строки
        /// </summary>
        object DefaultValue { get; }

        /// <summary>
        /// Столбец для таблицы в окне
        /// </summary>
        /// <param name="dataTableColumnName">Имя столбца в таблице данных</param>
        /// <param name="isReadOnly">Только для чтения</param>
        DataGridColumn GetDataGridColumn(string dataTableColumnName, bool isReadOnly);
    }
}
