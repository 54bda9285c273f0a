/*
 * View model for the rotate window. It loads a stored MepRotateUserConfig, passes its angle and
 * connected-element options to RotateService on each clockwise or anticlockwise command, and saves
 * the config when the window closes.
 */
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprMEPRotate.Services;
using mprMEPRotate.UserConfigs;
using System.Windows;
using System.Windows.Input;

namespace mprMEPRotate.DataContexts
{
    public class MepRotateContext : ObservableObject
    {
        private readonly RotateService _rotateService;
        private readonly UserSettingsService _userSettingsService;

        public MepRotateContext(RotateService rotateService)
        {
            _rotateService = rotateService;
            // Settings are keyed by the connector's Name, so Get here and Set in OnWindowClosed
            // use the same entry.
            _userSettingsService = new UserSettingsService(new ModPlusConnector().Name);
            UserConfig = _userSettingsService.Get<MepRotateUserConfig>();
            // The service's connection flag is copied only once, at construction.
            UserConfig.HaslongitudinalConnection = _rotateService.HaslongitudinalConnection;
        }

        public MepRotateUserConfig UserConfig { get; }

        /// <summary>
        /// The config is read when the command runs, so values edited in the window apply to the
        /// next rotation.
        /// </summary>
        public ICommand RotateClockwiseElementsCommand => new RelayCommand(
            () => _rotateService.RotateElements(UserConfig.Angle, true,
            UserConfig.IsRotateAllConnectedElements, UserConfig.IsRotateConnectedlongitudinalElements));

        public ICommand RotateAntiClockwiseElementsCommand => new RelayCommand(
            () => _rotateService.RotateElements(UserConfig.Angle, false,
            UserConfig.IsRotateAllConnectedElements, UserConfig.IsRotateConnectedlongitudinalElements));

        public ICommand OnWindowClosed => new RelayCommand(() => SafeExecute.Execute(() => _userSettingsService.Set(UserConfig)));

        public ICommand AcceptCommand => new RelayCommand<Window>(
            win =>
            {
                win.DialogResult = true;
            }, _ => _rotateService.IsActiveAcceptButton);
    }
}
