namespace mprWorksets.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Model;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Диалог удаления рабочих наборов с элементами: перенести элементы в другой рабочий набор или удалить их
    /// </summary>
    public class RemoveWorksetsViewModel : ObservableObject
    {
        private readonly Action<RemoveWorksetsViewModel> _accept;
        private readonly Action _cancel;
        private bool _isMoved = true;
        private ProcessingWorkset _selectedWorkset;

        public RemoveWorksetsViewModel(Action<RemoveWorksetsViewModel> accept, Action cancel, List<ProcessingWorkset> worksets)
        {
            _accept = accept;
            _cancel = cancel;
            Worksets = worksets;
            _selectedWorkset = worksets.FirstOrDefault(w => w.IsDefaultWorkset) ?? worksets.FirstOrDefault();
        }

        /// <summary>
        /// Рабочие наборы, в которые можно перенести элементы
        /// </summary>
        public List<ProcessingWorkset> Worksets { get; }

        /// <summary>
        /// Перенести элементы (иначе - удалить)
        /// </summary>
        public bool IsMoved
        {
            get => _isMoved;
            set
            {
                _isMoved = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Рабочий набор для элементов
        /// </summary>
        public ProcessingWorkset SelectedWorkset
        {
            get => _selectedWorkset;
            set
            {
                _selectedWorkset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Удалить рабочие наборы
        /// </summary>
        public ICommand AcceptCommand => new RelayCommand(() => _accept(this), _ => SelectedWorkset != null);

        /// <summary>
        /// Отмена
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(_cancel);
    }
}
