/*
 * Code-behind for the settings dialog, whose DataContext Command sets to the view model. Continue
 * and Cancel set DialogResult, which closes the modal window and tells Command whether to number.
 * Two hyperlinks open context menus built here: one sets the configuration's forced numbering
 * method, and the other fills the custom alphabet string from a chosen built-in alphabet. Both
 * handlers reach the configuration through the static SettingsWindowViewModel.Instance and do
 * nothing when it or its current configuration is null.
 */
namespace mpNumbering
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Enum;
    using Helpers;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            this.Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // Runs on ContentRendered, after the templates are applied. The prefix box loses its
            // right corners and the suffix box its left corners. CornerRadius is a value type, so
            // each modified copy must be written back with SetValue.
            ContentRendered += (_, _) =>
            {
                var prefixCornerRadius = (CornerRadius)PrefixTextBox.GetValue(ControlsAssist.CornerRadiusProperty);
                prefixCornerRadius.BottomRight = 0;
                prefixCornerRadius.TopRight = 0;
                PrefixTextBox.SetValue(ControlsAssist.CornerRadiusProperty, prefixCornerRadius);
                var suffixCornerRadius = (CornerRadius)SuffixTextBox.GetValue(ControlsAssist.CornerRadiusProperty);
                suffixCornerRadius.BottomLeft = 0;
                suffixCornerRadius.TopLeft = 0;
                SuffixTextBox.SetValue(ControlsAssist.CornerRadiusProperty, suffixCornerRadius);
            };

            // The forced-method menu also offers the custom alphabet and automatic choice; the
            // fill-alphabet menu offers only the Russian and English alphabets.
            ForcedLanguageHyperlink.ContextMenu = CreateLanguageChoiceContextMenuForButton(SetForcedLanguage, true, true);
            InsertFullAlphabetHyperlink.ContextMenu = CreateLanguageChoiceContextMenuForButton(SetCustomAlphabetToSelectedAlphabet, false, false);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e) => DialogResult = false;

        private void Continue_OnClick(object sender, RoutedEventArgs e) => DialogResult = true;

        /// <summary>
        /// Opens a hyperlink's attached menu on click; a sender without a context menu is ignored.
        /// </summary>
        private void ContextMenuElement_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink { ContextMenu: { } } hyperlink)
            {
                hyperlink.ContextMenu.IsOpen = true;
            }
        }

        private ContextMenu CreateLanguageChoiceContextMenuForButton(
            Action<NumberingMethod> action,
            bool withAuto,
            bool withUserAlphabet)
        {
            // Item order is Russian, then English, then the custom alphabet and automatic choice
            // when their flags are set.
            var comboItemsValues = new List<(NumberingMethod NumberingMethod, string LocalizedString)>
            {
                (NumberingMethod.AlphabetRus, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetRus)),
                (NumberingMethod.AlphabetEng, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetEng)),
            };
            if (withUserAlphabet)
            {
                comboItemsValues.Add((NumberingMethod.AlphabetCustom, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetCustom)));
            }

            if (withAuto)
            {
                comboItemsValues.Add((NumberingMethod.None, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.None)));
            }

            var contextMenu = new ContextMenu();
            // The menu is built in code, so the ModPlusStyle control styles are merged into its
            // own resources for its items to use.
            contextMenu.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ModPlusStyle;component/Styles/Controls.xaml") });
            foreach (var languageType in comboItemsValues)
            {
                var menuItem = new MenuItem
                {
                    Name = languageType.NumberingMethod.ToString(),
                    IsCheckable = false,
                    Header = languageType.LocalizedString,
                };
                // The foreach variable is a fresh variable on each iteration, so every item's
                // handler passes its own numbering method to the action.
                RoutedEventHandler forcedLanguageClickedAction = (_, _) => action(languageType.NumberingMethod);
                menuItem.Click += forcedLanguageClickedAction;
                contextMenu.Items.Add(menuItem);
            }

            return contextMenu;
        }

        private void SetForcedLanguage(NumberingMethod languageType)
        {
            if (SettingsWindowViewModel.Instance is null || SettingsWindowViewModel.Instance.CurrentConfiguration is null )
            {
                return;
            }
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // Only these four values are stored; any other value leaves the setting unchanged.
            switch (languageType)
            {
                case NumberingMethod.AlphabetRus:
                case NumberingMethod.AlphabetEng:
                case NumberingMethod.AlphabetCustom:
                case NumberingMethod.None:
                    config.ForcedNumberingMethod = languageType;
                    break;
            }
        }

        private void SetCustomAlphabetToSelectedAlphabet(NumberingMethod languageType)
        {
            if (SettingsWindowViewModel.Instance is null || SettingsWindowViewModel.Instance.CurrentConfiguration is null )
            {
                return;
            }
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // The chosen alphabet's characters are joined into one string, so characters a, b and
            // c give "abc", which replaces the current custom alphabet.
            var alphabet = AlphabetHelper.GetAlphabetForNumberingMethod(languageType);
            var alphabetStr = new String(alphabet.ToArray());
            config.AlphabetString = alphabetStr;
        }
    }
}
