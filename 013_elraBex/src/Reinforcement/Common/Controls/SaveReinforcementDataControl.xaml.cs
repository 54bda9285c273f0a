namespace Reinforcement.Common.Controls
{
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Содержимое диалога сохранения данных армирования (контекст -
    /// <see cref="Contexts.SaveReinforcementDataContext"/>)
    /// </summary>
    public partial class SaveReinforcementDataControl
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SaveReinforcementDataControl"/>
        /// </summary>
        public SaveReinforcementDataControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangRevitDlls");
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
