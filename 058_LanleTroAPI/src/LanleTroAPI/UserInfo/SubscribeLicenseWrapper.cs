/*
 * Holds a subscription license DTO, set once and exposed unchanged, next to a visibility flag. The
 * flag starts false and raises a change notification only when set to a different value.
 */
namespace ModPlusAPI.UserInfo
{
    using ModPlusAPI.Mvvm;
    using CyraVel.Dto;

    internal class SubscribeLicenseWrapper : ObservableObject
    {
        private bool _isVisible;

        public SubscribeLicenseWrapper(SubscribeLicenseInfoDto subscribeLicenseInfoDto)
        {
            SubscribeLicenseInfoDto = subscribeLicenseInfoDto;
        }

        public SubscribeLicenseInfoDto SubscribeLicenseInfoDto { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
