namespace ModPlusAPI.Windows.Controls
{
    using System.Windows;
    using System.Windows.Input;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Контрол выбора и правки конфигураций плагина. Его DataContext - контекст конфигураций окна
    /// (<see cref="Contexts.ConfigurationsContextCore{TConfiguration}"/>): когда контрол показан, контекст загружает
    /// конфигурации, а когда окно закрыто - сохраняет их
    /// </summary>
    public partial class ConfigurationsControl
    {
        public ConfigurationsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            ExecuteContextCommand("OnLoadedCommand");
            var window = Window.GetWindow(this);
            if (window != null)
                window.Closed += (o, args) => ExecuteContextCommand("OnClosedCommand");
        }

        /// <summary>
        /// The context is generic over the configuration type, so its commands are read by name.
        /// </summary>
        private void ExecuteContextCommand(string commandName)
        {
            var context = DataContext;
            if (context?.GetType().GetProperty(commandName)?.GetValue(context) is ICommand command && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
