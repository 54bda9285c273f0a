/*
 * Builds the command window's context around the given QR image generator, with a new parameter
 * service and empty image and URL parameter lists. Before a configuration switch it unsubscribes
 * from the outgoing configuration's element filter; after the switch it subscribes to the new one,
 * restores chosen parameters, then refreshes instance parameter state and the validation message.
 * Image or URL parameter changes rerun only those last two refreshes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using RenbeRia;
using mprQRCode.Models;
using mprQRCode.Services;

namespace mprQRCode.ViewModels;

public partial class MainContext
{
    /// <summary>
    /// Инициализирует новый экземпляр для окна команды: конфигурации хранятся в настройках плагина; при выборе
    /// конфигурации в ней восстанавливаются параметры из списков документа и проверяется возможность подстановки
    /// </summary>
    /// <param name="qrCodeGenerator">Генератор изображений QR-кодов</param>
    public MainContext(IQrCodeGenerator qrCodeGenerator)
        : base(ModPlusConnector.Instance, Command.Window)
    {
        _uiApplication = ModPlus.UiApplication;
        _parameterService = new ParameterService();
        _qrCodeGenerator = qrCodeGenerator;
        ImageParameters = new ObservableCollection<ParameterInfo>();
        UrlParameters = new ObservableCollection<ParameterInfo>();

        // Detaching from the outgoing configuration keeps its filter changes from still reaching
        // this context after the switch.
        OnConfigurationChanging += (_, configuration) =>
            configuration.ElementApplyFilter.PropertyChanged -= OnElementApplyFilterPropertyChanged;
        OnConfigurationChanged += (_, _) =>
        {
            SubscribeToElementApplyFilter();
            RestoreSelectedParameters();
            UpdateInstanceParameterState();
            UpdateValidationMessage();
        };
        OnConfigurationPropertyChanged += OnConfigurationParameterChanged;
    }

    private void OnConfigurationParameterChanged(object sender, PropertyChangedEventArgs args)
    {
        // Other configuration property changes are ignored here.
        if (args.PropertyName is nameof(Configuration.ImageParameter) or nameof(Configuration.UrlParameter))
        {
            UpdateInstanceParameterState();
            UpdateValidationMessage();
        }
    }
}
