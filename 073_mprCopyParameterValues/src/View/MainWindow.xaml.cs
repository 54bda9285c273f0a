/*
 * Main plugin window, built with a MainContext that becomes its data context, and titled with the
 * plugin's localized name. The IHideableDialog and IClosable members are met by Window's own
 * methods.
 */
namespace mprCopyParameterValues.View
{
    using System.Windows;
    using Abstractions;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Windows.Helpers;
    using ViewModels;

    /// <inheritdoc cref="Window" />
    /// <inheritdoc cref="IClosable" />
    /// <inheritdoc cref="IHideableDialog" />
    public partial class MainWindow : IHideableDialog, IClosable
    {
        /// <param name="context">Контекст главного окна</param>
        public MainWindow(MainContext context)
        {
            InitializeComponent();
            DataContext = context;
            Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector());
        }
    }
}
