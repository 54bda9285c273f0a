using System.Collections.Generic;
using System.Windows;
using ModPlusStyle.Controls;

namespace RenbeRia.View.Internal
{
    /// <summary>
    /// Окно имени новой цветовой схемы вкладок: имя не пустое и не занято другой схемой
    /// </summary>
    internal partial class NewColorizeSchemeNameWindow
    {
        private readonly List<string> _existingNames;

        public NewColorizeSchemeNameWindow(ModPlusWindow owner, List<string> existingNames)
        {
            InitializeComponent();
            Owner = owner;
            _existingNames = existingNames;
        }

        private void TbName_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var name = TbName.Text.Trim();
            BtAccept.IsEnabled = name.Length > 0 && !_existingNames.Contains(name);
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
