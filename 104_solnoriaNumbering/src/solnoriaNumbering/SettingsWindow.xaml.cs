/*
 * Code-behind for the settings dialog. The constructor sets the title from the plugin's localized
 * name, reshapes two text box corners after rendering, and attaches two language menus to
 * hyperlinks. One menu sets the forced numbering method, and the other fills the custom alphabet
 * string from a built-in alphabet. Continue and Cancel set DialogResult, which closes the modally
 * shown window and becomes the value Command tests. Both menu actions reach the configuration
 * through SettingsWindowViewModel.Instance and do nothing while it or its current configuration is
 * null.
 */
using solnoriaNumbering.Helpers;
using ModPlusAPI;
using solnoriaNumbering.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MenuItem = System.Windows.Controls.MenuItem;

namespace solnoriaNumbering
{
    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // CornerRadius is a struct, so the value read is a copy: the prefix box's right
            // corners and the suffix box's left corners are zeroed on that copy, which is then
            // written back with SetValue.
            ContentRendered += (_, _) =>
            {
                // strange cornerRadius setter for PrefixTextBox and SuffixTextBox
                var prefixTextBoxCornerRadius = (CornerRadius) PrefixTextBox.GetValue(
                    ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                prefixTextBoxCornerRadius.BottomRight = 0;
                prefixTextBoxCornerRadius.TopRight = 0;
                PrefixTextBox.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty,
                    prefixTextBoxCornerRadius);

                var suffixTextBoxCornerRadius = (CornerRadius) SuffixTextBox.GetValue(
                    ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                suffixTextBoxCornerRadius.BottomLeft = 0;
                suffixTextBoxCornerRadius.TopLeft = 0;
                SuffixTextBox.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty,
                    suffixTextBoxCornerRadius);
            };
            // With both flags true this menu offers four items in order: Rus, Eng, custom
            // alphabet, and None.
            ForcedLanguageHyperlink.ContextMenu =
                CreateLanguageChoiceContextMenuForButton(SetForcedLanguage, true, true);
            // With both flags false this menu offers only the Rus and Eng alphabets.
            InsertFullAlphabetHyperlink.ContextMenu =
                CreateLanguageChoiceContextMenuForButton(SetCustomAlphabetToSelectedAlphabet, false, false);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Continue_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// A left click on the hyperlink opens its menu in code, since a context menu otherwise
        /// opens on a right click; senders that are not hyperlinks with a menu are ignored.
        /// </summary>
        private void ContextMenuElement_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Hyperlink { ContextMenu: not null } hyperlink) return;
            hyperlink.ContextMenu.IsOpen = true;
        }

        private ContextMenu CreateLanguageChoiceContextMenuForButton(Action<NumberingMethod> action, bool withAuto, bool withUserAlphabet)
        {
            var choices = new List<(NumberingMethod, string)>
            {
                (NumberingMethod.AlphabetRus, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetRus)),
                (NumberingMethod.AlphabetEng, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetEng))
            };
            if (withUserAlphabet)
            {
                choices.Add(
                    (NumberingMethod.AlphabetCustom, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetCustom)));
            }
            if (withAuto)
            {
                choices.Add(
                    (NumberingMethod.None, AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.None)));
            }
            
            var contextMenu = new ContextMenu();
            // Menus built in code get the ModPlusStyle control styles only through this merged
            // dictionary.
            contextMenu.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/ModPlusStyle;component/Styles/Controls.xaml")
            });

            foreach (var languageType in choices)
            {
                var contextMenuElement = new MenuItem
                {
                    Name = languageType.Item1.ToString(),
                    IsCheckable = false,
                    Header = languageType.Item2
                };
                // The foreach variable is fresh for each iteration, so each item's handler passes
                // its own method to the action.
                contextMenuElement.Click += (_, _) => action(languageType.Item1);
                
                contextMenu.Items.Add(contextMenuElement);
            }

            return contextMenu;
        }

        private void SetForcedLanguage(NumberingMethod languageType)
        {
            if (SettingsWindowViewModel.Instance == null || SettingsWindowViewModel.Instance.CurrentConfiguration == null)
            {
                return;
            }

            var currentUserConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // Only these four values are accepted; any other value leaves ForcedNumberingMethod
            // unchanged.
            switch (languageType)
            {
                case NumberingMethod.AlphabetRus:
                case NumberingMethod.AlphabetEng:
                case NumberingMethod.AlphabetCustom:
                case NumberingMethod.None:
                    currentUserConfiguration.ForcedNumberingMethod = languageType;
                    break;
            }
        }

        private void SetCustomAlphabetToSelectedAlphabet(NumberingMethod languageType)
        {
            if (SettingsWindowViewModel.Instance == null || SettingsWindowViewModel.Instance.CurrentConfiguration == null)
            {
                return;
            }

            var currentUserConfiguration = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // The alphabet's characters are joined into a single string, so the characters A, B
            // and C give "ABC", which replaces the custom alphabet text.
            var alphabet = AlphabetHelper.GetAlphabetForNumberingMethod(languageType);
            var alphabetString = new string(alphabet.ToArray());
            currentUserConfiguration.AlphabetString = alphabetString;
        }
    }
}
