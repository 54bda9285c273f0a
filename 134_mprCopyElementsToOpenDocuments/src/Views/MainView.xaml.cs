using System;
using System.Windows.Controls;
using ModPlusAPI;
using mprCopyElementsToOpenDocuments.ViewModels;

namespace mprCopyElementsToOpenDocuments.Views
{
    /// <summary>
    /// Окно копирования элементов в открытые документы
    /// </summary>
    public partial class MainView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainView"/> class.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private MainViewModel ViewModel => (MainViewModel)DataContext;

        private void MainView_OnClosed(object sender, EventArgs e) => ViewModel.OnClosedCommand.Execute(null);

        /// <summary>
        /// Выбранный источник читается в дерево вкладки
        /// </summary>
        private void Source_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReferenceEquals(sender, CbSource))
                ViewModel.ProcessSelectedDocumentCommand.Execute(null);
            else
                ViewModel.ProcessSelectedDocumentModelElementsCommand.Execute(null);
        }

        /// <summary>
        /// Выбранный экземпляр связи перечитывает дерево вкладки
        /// </summary>
        private void LinkInstance_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReferenceEquals(sender, CbLinkInstanceGeneral))
                ViewModel.ProcessSelectedLinkInstanceGeneralCommand.Execute(null);
            else
                ViewModel.ProcessSelectedLinkInstanceCommand.Execute(null);
        }
    }
}
