namespace mprMaterialManager.DataContexts
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Сохранение пресета: имя (имя файла) и описание
    /// </summary>
    public class SavePresetContext : ObservableObject
    {
        private readonly ICollection<string> _existNames;
        private string _name;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SavePresetContext"/>.
        /// </summary>
        /// <param name="acceptAction">Сохранение</param>
        /// <param name="cancelAction">Отмена</param>
        /// <param name="existNames">Имена сохраненных пресетов</param>
        public SavePresetContext(Action<SavePresetContext> acceptAction, Action cancelAction, IEnumerable<string> existNames)
        {
            _existNames = new HashSet<string>(existNames, StringComparer.OrdinalIgnoreCase);
            AcceptCommand = new RelayCommand(() => acceptAction(this), _ => IsValidName);
            CancelCommand = new RelayCommand(cancelAction);
        }

        /// <summary>
        /// Имя пресета
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(IsExistName));
            }
        }

        /// <summary>
        /// Описание пресета
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Пресет с таким именем уже есть и будет заменен
        /// </summary>
        public bool IsExistName => !string.IsNullOrWhiteSpace(Name) && _existNames.Contains(Name.Trim());

        /// <summary>
        /// Имя годится для имени файла
        /// </summary>
        public bool IsValidName => !string.IsNullOrWhiteSpace(Name) && Name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;

        /// <summary>
        /// Сохранить
        /// </summary>
        public ICommand AcceptCommand { get; }

        /// <summary>
        /// Отмена
        /// </summary>
        public ICommand CancelCommand { get; }
    }
}
