/*
 * Bindable settings for the multi-align dialog. Users edit an observable list of angle items
 * through the add and delete commands. IsLimitedAngle notifies on change, while IsGroupTransaction
 * does not.
 */
namespace mprMEPAlign.UserConfigs
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Models;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Конфигурация пользователя для множественного выравнивания воздуховодов
    /// </summary>
    public class MultiAlignMepCurvesUserConfig : ObservableObject
    {
        private bool _isLimitedAngle;

        public ObservableCollection<AngleItem> AngleItems { get; set; } = new ObservableCollection<AngleItem>();

        public bool IsLimitedAngle
        {
            get => _isLimitedAngle;
            set
            {
                if (value == _isLimitedAngle)
                    return;

                _isLimitedAngle = value;
                OnPropertyChanged(nameof(IsLimitedAngle));
            }
        }

        public bool IsGroupTransaction { get; set; }

        public ICommand DeleteItemCommand => new RelayCommand<AngleItem>(
            item =>
            {
                // ObservableCollection.Remove does nothing and returns false if the item is not in
                // the list.
                AngleItems.Remove(item);
            });

        public ICommand AddAngle => new RelayCommand(
            () =>
            {
                // Appends an item with the values set by AngleItem's parameterless constructor.
                AngleItems.Add(new AngleItem());
            });
    }
}
