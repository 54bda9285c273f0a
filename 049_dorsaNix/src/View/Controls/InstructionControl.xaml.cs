/*
 * Instruction panel whose visibility is remembered per InstructionKeyName in the user
 * configuration file of the plugin named by ModPlusConnector. Each time the control loads, it
 * reads the stored value and shows or hides itself. The close button asks for confirmation; on
 * yes, it stores "False" under the same key and collapses the panel.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для InstructionControl.xaml
    /// </summary>
    public partial class InstructionControl
    {
        /// <summary>
        /// Свойство зависимости для ключа инструкции
        /// </summary>
        public static readonly DependencyProperty InstructionKeyNameProperty =
            DependencyProperty.Register(
                nameof(InstructionKeyName), 
                typeof(string), 
                typeof(InstructionControl),
                new PropertyMetadata(default(string)));

        /// <summary>
        /// Свойство зависимости для инструкции
        /// </summary>
        public static readonly DependencyProperty InstructionProperty =
            DependencyProperty.Register(
                nameof(Instruction), 
                typeof(string), 
                typeof(InstructionControl),
                new PropertyMetadata(default(string)));

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="InstructionControl"/>.
        /// </summary>
        public InstructionControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // Visibility is checked on every Loaded, not only once, so the panel follows the
            // stored value each time it is shown.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Имя ключа инструкции
        /// </summary>
        public string InstructionKeyName
        {
            get => (string)GetValue(InstructionKeyNameProperty); 
            set => SetValue(InstructionKeyNameProperty, value);
        }

        /// <summary>
        /// Инструкция
        /// </summary>
        public string Instruction
        {
            get => (string)GetValue(InstructionProperty); 
            set => SetValue(InstructionProperty, value);
        }

        /// <summary>
        /// Проверить видимость инструкции
        /// </summary>
        public void CheckVisibility()
        {
            var show = UserConfigFile.GetValue(ModPlusConnector.Instance.Name, InstructionKeyName);
            // A missing or unparsable value counts as visible. For example, null or "abc" makes
            // TryParse fail, which gives true; "False" gives false; "True" gives true.
            var result = !bool.TryParse(show, out var result1) || result1;

            Visibility = result ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void BtCloseInstruction_OnClick(object? sender, RoutedEventArgs e)
        {
            // The host window must be a ModPlusWindow, because the result of GetWindow is cast to
            // that type before the dialog is shown.
            var result = await DialogManager.ShowMessageAsync(
                (ModPlusWindow)Window.GetWindow(this),
                ModPlusAPI.Language.GetItem("msg23"), 
                null,
                MessageDialogStyle.AffirmativeAndNegative,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("yes"), 
                    NegativeButtonText = ModPlusAPI.Language.GetCommonItem("no")
                });
            if (result == MessageDialogResult.Affirmative)
            {
                // Stores "False" in the exact form that CheckVisibility parses as hidden, so the
                // panel stays collapsed on later loads.
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, InstructionKeyName, "False", true);
                Visibility = Visibility.Collapsed;
            }
        }

        private void OnLoaded(object? sender, RoutedEventArgs e)
        {
            CheckVisibility();
        }
    }
}
