using System.Windows;
using RenbeRia.Models;
using RenbeRia.ViewModels;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Окно условий на параметры фильтра элементов
    /// </summary>
    internal partial class EqualityParametersEditWindow
    {
        public EqualityParametersEditWindow()
        {
            InitializeComponent();
        }

        private void ParameterName_OnSelected(object sender, SelectedParameterInfo e)
        {
            if (sender is FrameworkElement { DataContext: EqualityParameterValue value })
                value.Name = e.IsKeySelected ? e.Key : e.Name;
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            ((EqualityParametersEditViewModel)DataContext).Accept();
            DialogResult = true;
        }
    }
}
