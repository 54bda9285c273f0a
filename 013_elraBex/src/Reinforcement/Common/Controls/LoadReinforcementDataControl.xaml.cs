namespace Reinforcement.Common.Controls
{
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Содержимое диалога загрузки данных армирования (контекст -
    /// <see cref="Contexts.LoadReinforcementDataContext"/>)
    /// </summary>
    public partial class LoadReinforcementDataControl
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="LoadReinforcementDataControl"/>
        /// </summary>
        public LoadReinforcementDataControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangRevitDlls");
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
