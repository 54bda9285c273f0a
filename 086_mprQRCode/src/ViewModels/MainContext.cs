/*
 * Backs the plugin window: it lists the project's image and URL parameters, ties the saved
 * configuration's choices to those lists, validates them, and runs the QR code fill. OnLoaded
 * fills the lists and subscribes to view activation, so switching to another document refills
 * them. OnClosed removes that subscription and the filter handler. Each refill restores the
 * selected parameters by name and kind, then recomputes the instance flag and the validation
 * message, and that message also gates CanExecute. The fill itself is run through
 * RenbeRiaEvent.Run and reported through a ResultService.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprQRCode.Models;
using mprQRCode.Services;
using mprQRCode.Views;

namespace mprQRCode.ViewModels;

/// <summary>
/// Контекст данных
/// </summary>
public partial class MainContext : ConfigurationsContext<Configuration>
{
    private readonly UIApplication _uiApplication;
    private readonly ParameterService _parameterService;
    private readonly IQrCodeGenerator _qrCodeGenerator;

    /// <summary>
    /// Hash of the document the lists were last built from; view activation compares against it to
    /// detect a switch to another document.
    /// </summary>
    private int _documentHash;
    private bool _isInstanceImageParameter;
    private string _validationMessage;

    /// <summary>
    /// Параметры для вывода QR-кода
    /// </summary>
    public ObservableCollection<ParameterInfo> ImageParameters { get; }

    /// <summary>
    /// Параметры со ссылкой
    /// </summary>
    public ObservableCollection<ParameterInfo> UrlParameters { get; }

    /// <summary>
    /// В проекте нет текстовых параметров для вывода QR-кода
    /// </summary>
    public bool HasNoImageParameters => ImageParameters.Count == 0;

    /// <summary>
    /// Параметр для вывода QR-кода находится в экземпляре семейства
    /// </summary>
    public bool IsInstanceImageParameter
    {
        get => _isInstanceImageParameter;

        private set
        {
            if (_isInstanceImageParameter == value)
                return;

            _isInstanceImageParameter = value;
            OnPropertyChanged(nameof(IsInstanceImageParameter));
        }
    }

    /// <summary>
    /// Сообщение, отображаемое в случае, когда нельзя выполнить подстановку QR-кодов
    /// </summary>
    public string ValidationMessage
    {
        get => _validationMessage;

        private set
        {
            if (_validationMessage == value)
                return;

            _validationMessage = value;
            OnPropertyChanged(nameof(ValidationMessage));
            // CanExecute is derived only from the message, so its change is announced at the same
            // time.
            OnPropertyChanged(nameof(CanExecute));
        }
    }

    /// <summary>
    /// Подстановка QR-кодов возможна
    /// </summary>
    public bool CanExecute => string.IsNullOrEmpty(ValidationMessage);

    /// <summary>
    /// Основная команда
    /// </summary>
    public ICommand ExecuteCommand => new RelayCommand<object>(_ => RenbeRiaEvent.Run(Execute));

    /// <inheritdoc />
    public override void OnLoaded()
    {
        // Recorded before filling, so that activating a view in the same document does not rebuild
        // the lists.
        _documentHash = _uiApplication.ActiveUIDocument.Document.GetHashCode();
        FillParameters();
        // The ViewActivated handler is attached inside a RenbeRiaEvent.Run call, wrapped in
        // SafeExecute.
        RenbeRiaEvent.Run(() =>
        {
            SafeExecute.Execute(() =>
            {
                _uiApplication.ViewActivated += OnViewActivated;
            });
        });
    }

    /// <inheritdoc />
    public override void PrepareConfiguration(Configuration configuration)
    {
    }

    /// <inheritdoc />
    public override void OnConfigurationsLoaded()
    {
    }

    /// <inheritdoc />
    public override void OnConfigurationsSaving()
    {
    }

    /// <inheritdoc />
    public override void OnClosed()
    {
        // Detaches from the current configuration's filter; with no configuration there is nothing
        // to remove.
        if (Configuration != null)
            Configuration.ElementApplyFilter.PropertyChanged -= OnElementApplyFilterPropertyChanged;

        RenbeRiaEvent.Run(() =>
        {
            SafeExecute.Execute(() =>
            {
                _uiApplication.ViewActivated -= OnViewActivated;
            });
        });
    }

    private void OnViewActivated(object sender, ViewActivatedEventArgs args)
    {
        SafeExecute.Execute(() =>
        {
            var documentHash = args.Document.GetHashCode();
            if (documentHash == _documentHash)
                return;

            _documentHash = documentHash;
            FillParameters();
        });
    }

    private void SubscribeToElementApplyFilter()
    {
        if (Configuration == null)
            return;

        Configuration.ElementApplyFilter.PropertyChanged += OnElementApplyFilterPropertyChanged;
    }

    private void OnElementApplyFilterPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // Only a change to the category list can change parameter availability, so other filter
        // changes do not trigger revalidation.
        if (args.PropertyName == nameof(ElementApplyFilter.CategoriesString))
            UpdateValidationMessage();
    }

    private void RestoreSelectedParameters()
    {
        if (Configuration == null)
            return;

        // A saved choice is matched by name and by instance-or-type kind; if the current document
        // has no such parameter, the selection becomes null and validation reports it.
        Configuration.ImageParameter = ImageParameters.FirstOrDefault(p =>
            p.Name == Configuration.ImageParameterName && p.IsInstanceParameter == Configuration.IsInstanceImageParameter);
        Configuration.UrlParameter = UrlParameters.FirstOrDefault(p =>
            p.Name == Configuration.UrlParameterName && p.IsInstanceParameter == Configuration.IsInstanceUrlParameter);
    }

    private void UpdateInstanceParameterState()
    {
        SafeExecute.Execute(() =>
        {
            // With no selected image parameter, the flag reads false.
            IsInstanceImageParameter = Configuration?.ImageParameter?.IsInstanceParameter ?? false;
        });
    }

    private void UpdateValidationMessage()
    {
        if (Configuration == null)
        {
            ValidationMessage = null;
            return;
        }

        // The checks run in a fixed order: URL parameter, then image parameter, then category
        // availability. Only the first problem found is shown.
        if (Configuration.UrlParameter == null)
        {
            ValidationMessage = Language.GetItem("m2");
            return;
        }

        if (Configuration.ImageParameter == null)
        {
            ValidationMessage = Language.GetItem("m3");
            return;
        }

        ValidationMessage = GetUnavailableParameterMessage();
    }

    private string GetUnavailableParameterMessage()
    {
        var doc = _uiApplication.ActiveUIDocument.Document;

        // If both parameters are unavailable in the filter's categories, the message names the URL
        // parameter.
        if (!_parameterService.IsParameterAvailableInCategories(doc, Configuration.ElementApplyFilter, Configuration.UrlParameter))
            return string.Format(Language.GetItem("m10"), Configuration.UrlParameter.Name);
        if (!_parameterService.IsParameterAvailableInCategories(doc, Configuration.ElementApplyFilter, Configuration.ImageParameter))
            return string.Format(Language.GetItem("m10"), Configuration.ImageParameter.Name);

        return null;
    }

    private void FillParameters()
    {
        SafeExecute.Execute(() =>
        {
            // Clearing first keeps entries from a previously active document out of the new lists.
            ImageParameters.Clear();
            UrlParameters.Clear();

            _parameterService.GetParameters(
                _uiApplication.ActiveUIDocument.Document,
                out var imageParameters,
                out var urlParameters);

            foreach (var imageParameter in imageParameters)
            {
                ImageParameters.Add(imageParameter);
            }

            foreach (var urlParameter in urlParameters)
            {
                UrlParameters.Add(urlParameter);
            }

            // Restoring must follow the refill because it searches the new lists; the instance
            // flag and the message are then derived from the restored choices.
            RestoreSelectedParameters();
            OnPropertyChanged(nameof(HasNoImageParameters));
            UpdateInstanceParameterState();
            UpdateValidationMessage();
        });
    }

    private void Execute()
    {
        SafeExecute.Execute(() =>
        {
            var uiDocument = _uiApplication.ActiveUIDocument;
            // Elements come from the document that is active when the command runs, filtered by
            // the configuration.
            var elements = new GetElementService(uiDocument).GetElements(Configuration.ElementApplyFilter);
            // When nothing matches, a message is shown and no transaction is opened.
            if (elements.Count == 0)
            {
                MessageBox.Show(Language.GetItem("m1"), MessageBoxIcon.Close);
                return;
            }

            // A new ResultService for each run collects the warnings and errors from
            // QrCodeService, plus the final summary.
            var resultService = new ResultService();
            var count = new QrCodeService(uiDocument.Document, _qrCodeGenerator, resultService).Execute(elements, Configuration);
            ShowResult(resultService, count);
        });
    }

    private void ShowResult(ResultService resultService, int count)
    {
        // The summary is marked Good when at least one parameter was set and Info when none were.
        resultService.Add(string.Format(Language.GetItem("m8"), count), count > 0 ? ResultItemType.Good : ResultItemType.Info);
        resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
    }
}
