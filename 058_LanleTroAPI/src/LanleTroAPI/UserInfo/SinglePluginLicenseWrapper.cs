/*
 * Wraps a single-function license DTO together with a visibility flag for the view. The DTO is set
 * once in the constructor and exposed unchanged. IsVisible starts false and notifies bindings only
 * when it really changes.
 */
namespace ModPlusAPI.UserInfo
{
    using ModPlusAPI.Mvvm;
    using CyraVel.Dto;

    internal class SinglePluginLicenseWrapper : ObservableObject
    {
        private bool _isVisible;

        public SinglePluginLicenseWrapper(SingleFunctionLicenseInfoDto singleFunctionLicenseInfoDto)
        {
            SingleFunctionLicenseInfoDto = singleFunctionLicenseInfoDto;
        }

        public SingleFunctionLicenseInfoDto SingleFunctionLicenseInfoDto { get; }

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
