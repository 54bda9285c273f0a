/*
 * Backs the settings window. On construction it fills the language and theme lists and selects the
 * saved values through the same setters the view uses, so their side effects reach the window at
 * once. The other options read the registry or the user config file on every get and write back
 * straight from the setter, so there is no separate save step. A notice appears when the chosen
 * language differs from the one active at load.
 */
namespace ModPlus
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using ModPlusAPI;
    using static ModPlusAPI.Language;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.UserInfo;
    using ModPlusAPI.Windows;
    using ModPlusStyle;
    using Services;
    using Services.Internal;

    public class SettingsViewModel : ObservableObject
    {
        private readonly SettingsWindow _parentWindow;
        private LangItem _selectedLanguage;
        /// <summary>
        /// Language name captured once at load and compared with the current selection to decide
        /// whether the notice is shown.
        /// </summary>
        private string _languageOnWindowOpen;

        public SettingsViewModel(SettingsWindow parentWindow)
        {
            _parentWindow = parentWindow;
            FillData();
        }

        public List<LangItem> Languages { get; private set; }

        public LangItem SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                // Equal items return early, so selecting the current language again does not
                // rebind the window's providers.
                if (_selectedLanguage == value)
                    return;
                _selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
                OnPropertyChanged(nameof(MessageAboutLanguageVisibility));
                // Reads value.Name, so a null selection throws here. The language is changed
                // globally first, then the window's default, LangApi and LangCommon providers are
                // rebound so all three resource sets switch.
                Language.SetCurrentLanguage(value.Name);
                Language.SetLanguageProviderForModPlusWindow(_parentWindow);
                Language.SetLanguageProviderForModPlusWindow(_parentWindow, "LangApi");
                Language.SetLanguageProviderForModPlusWindow(_parentWindow, "LangCommon");
            }
        }

        public Visibility MessageAboutLanguageVisibility => SelectedLanguage.Name != _languageOnWindowOpen
            ? Visibility.Visible
            : Visibility.Collapsed;

        public List<Theme> Themes { get; private set; }

        public Theme SelectedTheme
        {
            // There is no backing field: the theme is looked up from the stored style name on each
            // read, so the setter must write Variables.PluginStyle before raising the change.
            get => ThemeManager.GetTheme(Variables.PluginStyle);
            set
            {
                Variables.PluginStyle = value.Name;
                OnPropertyChanged(nameof(SelectedTheme));
                ThemeManager.ChangeTheme(_parentWindow, value);
                _parentWindow.ApplyThemeToNestedControls(value);
            }
        }

        public bool IsCompactMode
        {
            get => ThemeManager.IsCompactMode;
            set
            {
                // The flag is persisted first, then the current theme is applied again so the
                // compact flag takes effect on the open window.
                RegistryUtils.SetValue("CompactMode", value.ToString());
                ThemeManager.IsCompactMode = value;
                ThemeManager.ChangeTheme(_parentWindow, SelectedTheme);
                _parentWindow.ApplyThemeToNestedControls(SelectedTheme);
                OnPropertyChanged(nameof(IsCompactMode));
            }
        }

        public bool SaveWindowsPosition
        {
            // A missing or unparsable registry value reads as false.
            get => bool.TryParse(RegistryUtils.GetValue("SaveWindowsPosition"), out var r) && r;
            set => RegistryUtils.SetValue("SaveWindowsPosition", value.ToString());
        }

        public bool CloseWindowsByEsc
        {
            get
            {
                // Unlike the other flags, a missing or unparsable value defaults to true.
                if (!bool.TryParse(RegistryUtils.GetValue("CloseWindowsByEsc"), out var result))
                    result = true;
                return result;
            }
            set => RegistryUtils.SetValue("CloseWindowsByEsc", value.ToString());
        }

        public bool LevelRemovedNotification
        {
            get => bool.TryParse(UserConfigFile.GetValue("RengaModule", "LevelRemovedNotification"), out var b) && b;
            set => UserConfigFile.SetValue("RengaModule", "LevelRemovedNotification", value.ToString(), true);
        }

        public bool NewYearDecorations
        {
            get => RegistryUtils.GetValue<bool>("NewYearDecoration");
            set
            {
                // The decoration service is switched on or off in the setter itself, so the change
                // shows without a restart.
                RegistryUtils.SetValue("NewYearDecoration", value.ToString());
                if (value)
                    NewYearDecorationService.Enable();
                else
                    NewYearDecorationService.Disable();
            }
        }

        public bool IsVisibleNewYearDecorationOption => NewYearDecorationService.IsInDate();

        public ICommand NotificationSettingsCommand => new RelayCommand(
            () =>
            {
                try
                {
                    UserInfoService.ShowUserNotificationSettings();
                }
                catch (Exception e)
                {
                    ExceptionBox.Show(e);
                }
            });

        public void FillData()
        {
            try
            {
                FillAndSetLanguages();
                FillThemesAndColors();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        private void FillAndSetLanguages()
        {
            Languages = Language.GetLanguagesByFiles();
            OnPropertyChanged(nameof(Languages));
            // First throws when the current language has no matching entry. FillData catches and
            // shows that exception, and themes are then left unfilled.
            var savedLanguage = Languages.First(li => li.Name == Language.CurrentLanguageName);
            // This is captured before the setter runs, so the notice starts collapsed.
            _languageOnWindowOpen = savedLanguage.Name;
            SelectedLanguage = savedLanguage;
        }

        private void FillThemesAndColors()
        {
            Themes = ThemeManager.Themes.ToList();
            OnPropertyChanged(nameof(Themes));
            // Falls back to the first theme when no style name is saved or the saved name matches
            // nothing. An empty theme list throws here.
            Theme selectedTheme = ThemeManager.Themes.First();
            string savedPluginStyleName = Variables.PluginStyle;
            if (!string.IsNullOrEmpty(savedPluginStyleName))
            {
                var savedTheme = ThemeManager.Themes.FirstOrDefault(t => t.Name == savedPluginStyleName);
                if (savedTheme != null)
                    selectedTheme = savedTheme;
            }

            // Going through the setter also writes the chosen name back to Variables.PluginStyle,
            // so a fallback theme becomes the saved style.
            SelectedTheme = selectedTheme;
        }
    }
}
