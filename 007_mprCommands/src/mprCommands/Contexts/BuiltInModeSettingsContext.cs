/*
 * Settings dialog model for built-in mode. Three window commands add the runner at the top, add it
 * at the bottom, or remove it. Each one records the choice under the BuiltInMode user setting and
 * closes the window passed as the command parameter. The add commands are enabled only while the
 * service reports nothing added, and remove only while it does.
 */
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprCommands.Services;

namespace mprCommands.Contexts;

public class BuiltInModeSettingsContext
{
    private readonly BuiltInRunnerService _service;
    private readonly UserSettingsService _userSettingsService;

    public BuiltInModeSettingsContext()
    {
        _service = new BuiltInRunnerService();
        _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
        RegistrationContext = new RegistrationContext();
        // Registration is checked once, when the dialog model is built.
        RegistrationContext.CheckRegistration();
    }

    public RegistrationContext RegistrationContext { get; }

    /// <summary>
    /// A new command object is created on every read of this property.
    /// </summary>
    public System.Windows.Input.ICommand AddOnTopCommand => new RelayCommand<System.Windows.Window>(
        win =>
        {
            SafeExecute.Execute(() =>
            {
                _service.Add(true);
                // If Add throws, the setting is not written and the window stays open, because the
                // rest of the lambda is skipped.
                _userSettingsService.Set("Top", "BuiltInMode");
                win.Close();
            });
        },
        _ => !_service.Added);

    public System.Windows.Input.ICommand AddOnBottomCommand => new RelayCommand<System.Windows.Window>(
        win =>
        {
            SafeExecute.Execute(() =>
            {
                _service.Add(false);
                _userSettingsService.Set("Bottom", "BuiltInMode");
                win.Close();
            });
        },
        _ => !_service.Added);

    public System.Windows.Input.ICommand RemoveCommand => new RelayCommand<System.Windows.Window>(
        win =>
        {
            SafeExecute.Execute(() =>
            {
                _service.Remove();
                _userSettingsService.Set("None", "BuiltInMode");
                win.Close();
            });
        },
        _ => _service.Added);
}
