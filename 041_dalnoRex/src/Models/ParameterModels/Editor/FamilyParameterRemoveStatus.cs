namespace dalnoRex.Models.ParameterModels.Editor
{
    using System.Collections.Generic;
    using System.Linq;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Семейственный параметр для удаление для окончательного решения о статусе - можно удалить с учетом его использования
    /// и инфорация о том, где используется
    /// </summary>
    public class FamilyParameterRemoveStatus : ObservableObject
    {
        private bool _isChecked;

        /// <summary>
        /// UsedIn starts empty, so the parameter counts as removable until usages are added.
        /// </summary>
        public FamilyParameterRemoveStatus(FamilyParameterWrapper parameter)
        {
            Parameter = parameter;
            Name = parameter.Name;
            UsedIn = new List<string>();
        }

        /// <summary>
        /// Референс для дальнейшего использования
        /// </summary>
        public FamilyParameterWrapper Parameter { get; }

        /// <summary>
        /// Имя параметра для отображения в сообщении без его группы
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Где используется
        /// </summary>
        public List<string> UsedIn { get; }

        /// <summary>
        /// Строка для отображения в WPF датагриде
        /// </summary>
        public string UsedInString => string.Join(System.Environment.NewLine, UsedIn);

        /// <summary>
        /// Можно ли удалять в текущей конфигурации
        /// </summary>
        public bool CanRemoved => !UsedIn.Any();

        /// <summary>
        /// Признак того, что параметр удаляется
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
