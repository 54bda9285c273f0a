namespace mprMEPAlign.DataContexts
{
    using Models;
    using ModPlusAPI.Mvvm;
    using UserConfigs;

    /// <summary>
    /// Контекст окна настроек множественного выравнивания
    /// </summary>
    public class MultiAlignMepCurvesContext : ObservableObject
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="MultiAlignMepCurvesContext"/>
        /// </summary>
        public MultiAlignMepCurvesContext()
        {
            // the angles of the usual elbows are offered
            foreach (var angle in new double[] { 15, 30, 45, 60, 90 })
                UserConfig.AngleItems.Add(new AngleItem { Angle = angle });
        }

        /// <summary>
        /// Настройки
        /// </summary>
        public MultiAlignMepCurvesUserConfig UserConfig { get; } = new MultiAlignMepCurvesUserConfig();
    }
}
