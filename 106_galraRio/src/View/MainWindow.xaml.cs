using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using galraRio.Context;
using ModPlusAPI;

namespace galraRio.View
{
    /// <summary>
    /// Окно разрезания: способ выбирается списком, его панель показывается с контекстом способа
    /// </summary>
    public partial class MainWindow
    {
        private readonly List<IPartControl> _partControls = new List<IPartControl>
        {
            new ByLevelsControl(),
            new ByReferencePlanesControl(),
            new ByElementsControl(),
            new MaximumHeightControl(),
            new ExactHeightControl(),
            new CountControl()
        };

        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            CbMethod.ItemsSource = _partControls.Select(c => c.SplitMethod).ToList();
            CbMethod.SelectedIndex = 0;
            DataContextChanged += (s, e) => CbMethod_OnSelectionChanged(CbMethod, null);
        }

        private void CbMethod_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(DataContext is MainContext context) || CbMethod.SelectedIndex < 0)
                return;
            var control = (UserControl)_partControls[CbMethod.SelectedIndex];
            context.CurrentContext = context.Contexts.First(c => c.SplitMethod == ((IPartControl)control).SplitMethod);
            control.DataContext = context.CurrentContext;
            PartControl.Content = control;
            WallTopBoundPanel.Visibility = context.CurrentContext is ByLevelsContext ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Split_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
