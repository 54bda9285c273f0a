/*
 * Code-behind for the settings dialog. The constructor sets the localized title, squares the inner
 * corners of the prefix and suffix boxes once rendered, and attaches language context menus to two
 * hyperlinks. Continue and Cancel set DialogResult, which closes the modal window and becomes the
 * value Command tests. Menu items built by CreateLanguageChoiceContextMenuForButton call back with
 * a NumberingMethod. That method is written to the current configuration either as the forced
 * numbering method or as a custom alphabet string.
 */
using mpNumbering.Enum;

#pragma warning disable CS8622
namespace mpNumbering
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Helpers;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Окно выбора настроек
    /// </summary>
    public partial class SettingsWindow
    {
        /// <summary>Initializes a new instance of the <see cref="SettingsWindow"/> class.</summary>
        public SettingsWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // Runs after rendering, once the styled value can be read. CornerRadius is a struct,
            // so the edited copy has to be set back on the control.
            ContentRendered += (_, _) =>
            {
                var currentCornerRadius = PrefixTextBox.GetValue(ControlsAssist.CornerRadiusProperty);
                // If the property holds no CornerRadius, the box keeps its shape.
                if (currentCornerRadius is CornerRadius cornerRadius)
                {
                    cornerRadius.BottomRight = 0;
                    cornerRadius.TopRight = 0;
                    PrefixTextBox.SetValue(ControlsAssist.CornerRadiusProperty, cornerRadius);
                }

                var suffixCornerRadius = SuffixTextBox.GetValue(ControlsAssist.CornerRadiusProperty);
                if (suffixCornerRadius is CornerRadius suffixRadius)
                {
                    suffixRadius.BottomLeft = 0;
                    suffixRadius.TopLeft = 0;
                    SuffixTextBox.SetValue(ControlsAssist.CornerRadiusProperty, suffixRadius);
                }
            };

            // The forced-language menu includes the custom alphabet and the automatic None option;
            // the insert-alphabet menu offers only the two built-in alphabets.
            ForcedLanguageHyperlink.ContextMenu =
                CreateLanguageChoiceContextMenuForButton(SetForcedLanguage, true, true);
            InsertFullAlphabetHyperlink.ContextMenu =
                CreateLanguageChoiceContextMenuForButton(SetCustomAlphabetToSelectedAlphabet, false, false);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes the modal window with false, so ShowModalWindow returns false and Command
            // skips numbering.
            DialogResult = false;
        }

        private void Continue_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Opens the hyperlink's context menu on an ordinary click; senders that are not a
        /// Hyperlink, or that have no menu, are ignored.
        /// </summary>
        private void ContextMenuElement_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Hyperlink h)
            {
                return;
            }

            if (h.ContextMenu == null)
            {
                return;
            }

            h.ContextMenu.IsOpen = true;
        }

        private ContextMenu CreateLanguageChoiceContextMenuForButton(System.Action<NumberingMethod> action, bool withAuto, bool withUserAlphabet)
        {
            // Russian and English always come first, and Custom is added before None, so with both
            // flags set the order is Rus, Eng, Custom, None.
            List<(NumberingMethod LanguageType, string LocalizationString)> languages =
                [
                    (NumberingMethod.AlphabetRus,
                        AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetRus)),
                    (NumberingMethod.AlphabetEng,
                        AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetEng))
                ];
            
            if (withUserAlphabet)
            {
                languages.Add((NumberingMethod.AlphabetCustom,
                    AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.AlphabetCustom)));
            }
            
            if (withAuto)
            {
                languages.Add((NumberingMethod.None,
                    AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod.None)));
            }
            
            var contextMenu = new ContextMenu();
            // The menu is built in code, so the ModPlusStyle control styles are merged in to give
            // it the same look as the window.
            contextMenu.Resources.MergedDictionaries.Add(
                new ResourceDictionary
                {
                    Source = new System.Uri("pack://application:,,,/ModPlusStyle;component/Styles/Controls.xaml"),
                });
            
            foreach (var languageType in languages)
            {
                var languageItem = new MenuItem
                {
                    Name = languageType.LanguageType.ToString(),
                    IsCheckable = false,
                    Header = languageType.LocalizationString
                };
                // The foreach variable is fresh on each iteration, so every item invokes the
                // action with its own NumberingMethod.
                languageItem.Click += (_, _) =>
                {
                    action.Invoke(languageType.LanguageType);
                };
                contextMenu.Items.Add(languageItem);
            }
            
            return contextMenu;
        }

        private void SetForcedLanguage(NumberingMethod languageType)
        {
            // Without a view model or a current configuration, the choice is dropped.
            if (SettingsWindowViewModel.Instance == null ||
                SettingsWindowViewModel.Instance.CurrentConfiguration == null)
            {
                return;
            }
            
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;

            switch (languageType)
            {
                case NumberingMethod.AlphabetRus:
                case NumberingMethod.AlphabetEng:
                case NumberingMethod.None:
                case NumberingMethod.AlphabetCustom:
                    config.ForcedNumberingMethod = languageType;
                    break;
                // Any other value leaves the configuration unchanged.
                default:
                    return;
            }
        }

        private void SetCustomAlphabetToSelectedAlphabet(NumberingMethod languageType)
        {
            if (SettingsWindowViewModel.Instance == null ||
                SettingsWindowViewModel.Instance.CurrentConfiguration == null)
            {
                return;
            }
            
            var config = SettingsWindowViewModel.Instance.CurrentConfiguration;
            // Joins the alphabet's characters into one string; for example A, B, C become "ABC".
            // This replaces whatever alphabet string the configuration held.
            var alphabet = AlphabetHelper.GetAlphabetForNumberingMethod(languageType);
            var alphabetString = new string(alphabet.ToArray());
            config.AlphabetString = alphabetString;
        }
    }
}
