namespace mprColorizer.ViewModels
{
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Контекст главного окна: создание
    /// </summary>
    public partial class MainContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        /// <param name="window">Главное окно</param>
        /// <param name="uiApplication">Revit</param>
        public MainContext(ModPlusWindow window, UIApplication uiApplication)
            : base(ModPlusConnector.Instance, window)
        {
            _uiApplication = uiApplication;
            _resultService = new ResultService();
            _patternUtils = new Services.PatternUtils();

            // Without the full version a configuration keeps at most five conditions
            _isFullVersion = Registration.IsFunctionBought(ModPlusConnector.Instance);
            PropertyChanged += OnPropertyChanged;
            OnConfigurationChanging += OnOnConfigurationChanging;
        }
    }
}
