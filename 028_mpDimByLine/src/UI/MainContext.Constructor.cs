namespace mpDimByLine.UI
{
    using System;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    public partial class MainContext
    {
        /// <summary>
        /// Инициализирует новый экземпляр: конфигурации хранятся в настройках плагина; выбор другой конфигурации
        /// загружает в нее данные текущего документа и очищает строки поиска, а выключение фильтра сворачивает его группу
        /// </summary>
        /// <param name="parentWindow">Окно</param>
        /// <param name="configurationsWithDescription">Конфигурации с описанием</param>
        /// <param name="askNameOnConfigurationCreation">Запрашивать имя новой конфигурации</param>
        public MainContext(ModPlusWindow parentWindow, bool configurationsWithDescription, bool askNameOnConfigurationCreation)
            : base(ModPlusConnector.Instance, parentWindow, configurationsWithDescription, askNameOnConfigurationCreation)
        {
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleNoLicenseMessage = true;
                }
            }

            PropertyChanged += OnSettingsContextPropertyChanged;
            OnConfigurationChanged += (sender, configuration) => WipeSearchStrings(sender, EventArgs.Empty);
            OnConfigurationPropertyChanged += CollapseHiddenGroup;
        }
    }
}
