/*
 * Code-behind for an instruction panel the user can dismiss. Each time the control is loaded, it
 * reads a flag from the ModPlus user configuration under this plugin's name and
 * InstructionKeyName, then shows or collapses itself. The close button asks for confirmation; on
 * yes it stores the flag as false and hides the panel. InstructionKeyName selects which stored
 * value is read and written.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;

    /// <inheritdoc cref="UserControl" />
    public partial class InstructionControl
    {
        /// <summary>
        /// The <see cref="InstructionKeyName"/> dependency property
        /// </summary>
        public static readonly DependencyProperty InstructionKeyNameProperty = DependencyProperty.Register(
            nameof(InstructionKeyName),
            typeof(string),
            typeof(InstructionControl),
            new PropertyMetadata(default(string)));

        /// <summary>
        /// The <see cref="Instruction"/> dependency property
        /// </summary>
        public static readonly DependencyProperty InstructionProperty = DependencyProperty.Register(
            nameof(Instruction),
            typeof(string),
            typeof(InstructionControl),
            new PropertyMetadata(default(string)));

        /// <summary>
        /// The <see cref="InstructionControl"/> constructor
        /// </summary>
        public InstructionControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // Visibility is refreshed on every Loaded, so a stored choice applies whenever the
            // control appears again.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Ключ для сохранения параметра видимости
        /// </summary>
        public string InstructionKeyName
        {
            get => (string)GetValue(InstructionKeyNameProperty);
            set => SetValue(InstructionKeyNameProperty, value);
        }

        /// <summary>
        /// Текст инструкции
        /// </summary>
        public string Instruction
        {
            get => (string)GetValue(InstructionProperty);
            set => SetValue(InstructionProperty, value);
        }

        /// <summary>
        /// Проверка необходимости отображения инструкции
        /// </summary>
        public void CheckVisibility()
        {
            bool needShow;
            // A value that does not parse as a boolean, including null or empty, shows the panel;
            // "False" (in any letter case) collapses it and "True" shows it.
            if (!bool.TryParse(
                    UserConfigFile.GetValue(ModPlusConnector.Instance.Name, InstructionKeyName), out bool result))
                needShow = true;
            else
                needShow = result;
            
            Visibility = needShow ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void BtCloseInstruction_OnClick(object sender, RoutedEventArgs e)
        {
            // The host window is cast to ModPlusWindow for the dialog, so this handler needs such
            // a host; it is async void because it is an event handler that awaits the dialog.
            MessageDialogResult result = await DialogManager.ShowMessageAsync(
                (ModPlusWindow)Window.GetWindow(this),
                ModPlusAPI.Language.GetItem("msg23"),
                null,
                MessageDialogStyle.AffirmativeAndNegative,
                settings: new MetroDialogSettings
                {
                    AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("yes"),
                    NegativeButtonText = ModPlusAPI.Language.GetCommonItem("no")
                });

            if (result == MessageDialogResult.Affirmative)
            {
                // It is stored as "False" so the next CheckVisibility parses it and keeps the
                // panel collapsed.
                UserConfigFile.SetValue(ModPlusConnector.Instance.Name, InstructionKeyName, "False", true);
                Visibility = Visibility.Collapsed;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CheckVisibility();
        }
    }
}
