namespace mprVisibility.Contexts
{
    using Autodesk.Revit.DB.Events;
    using ModPlusAPI.Mvvm;
    using System.Windows.Controls;

    /// <summary>
    /// Базовый тип для разделов
    /// </summary>
    public abstract class BasePartContext : ObservableObject
    {
        /// <summary>
        /// Backing field for IsSelected; OnPartContextSelected runs only when it changes from false
        /// to true.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Техническое имя
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Отображаемое имя
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Элемент управления
        /// </summary>
        public abstract UserControl Control { get; }

        /// <summary>
        /// Флаг, указывающий, что таб выбран для отображения
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the same value again returns early, so neither the change notice nor the
                // selection action runs again.
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged();
                if (value)
                    OnPartContextSelected();
            }
        }

        /// <summary>
        /// Действие выполняемое при события смены вида
        /// </summary>
        public abstract void OnViewChanged(bool docChanged, bool viewTypeChanged);

        /// <summary>
        /// Действия при внесении изменения в документ
        /// </summary>
        public abstract void OnDocumentModified(
            DocumentChangedEventArgs e, 
            bool hasEmptyElement, 
            bool viewTemplateChanged);

        /// <summary>
        /// Действия при выборе таблицы
        /// </summary>
        public abstract void OnPartContextSelected();

        /// <summary>
        /// Обновить контекст
        /// </summary>
        public abstract void Refresh();

        /// <summary>
        /// Изменить тему
        /// </summary>
        public abstract void ChangeTheme();
    }
}
