namespace Reinforcement.Common.Services
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia.Utils;

    /// <summary>
    /// Нормативный радиус загиба арматурных стержней (по выбранному нормативному документу) и исправление
    /// диаметров загиба типов арматурных стержней, которые меньше нормативных
    /// </summary>
    public class RebarBendRuleService
    {
        private const string SettingsSection = "RebarBendRules";

        private static RebarBendRuleService _instance;

        /// <summary>
        /// Имена типов, о которых уже сообщено в текущем сеансе работы
        /// </summary>
        private readonly HashSet<string> _showedErrors = new HashSet<string>();

        /// <summary>
        /// Статический экземпляр
        /// </summary>
        public static RebarBendRuleService Instance => _instance ??= new RebarBendRuleService();

        /// <summary>
        /// Нормативный документ, по которому определяется загиб (настройка пользователя)
        /// </summary>
        public RebarBendRuleSourceDocument SourceDocument
        {
            get => Enum.TryParse(UserConfigFile.GetValue(SettingsSection, nameof(SourceDocument)), out RebarBendRuleSourceDocument d)
                ? d
                : RebarBendRuleSourceDocument.Sp63;
            set => UserConfigFile.SetValue(SettingsSection, nameof(SourceDocument), value.ToString(), true);
        }

        /// <summary>
        /// Исправлять загиб существующих в модели типов арматурных стержней (настройка пользователя)
        /// </summary>
        public bool FixBendInExistRebarBarTypes
        {
            get => bool.TryParse(UserConfigFile.GetValue(SettingsSection, nameof(FixBendInExistRebarBarTypes)), out var b) && b;
            set => UserConfigFile.SetValue(SettingsSection, nameof(FixBendInExistRebarBarTypes), value.ToString(), true);
        }

        /// <summary>
        /// Нормативный радиус загиба (по оси оправки: половина ее диаметра) в миллиметрах.
        /// СП 63.13330: гладкие стержни - 2,5d (d &lt; 20 мм) и 4d; периодического профиля - 5d (d &lt; 20 мм) и 8d.
        /// EN 1992-1-1 (табл. 8.1N): 4d (d ≤ 16 мм) и 7d
        /// </summary>
        /// <param name="diameterMm">Диаметр стержня, мм</param>
        /// <param name="deformationType">Вид поверхности стержня</param>
        public double GetNormativeBendRadiusInMm(double diameterMm, RebarDeformationType deformationType)
        {
            double mandrelDiameters;
            if (SourceDocument == RebarBendRuleSourceDocument.En1992)
                mandrelDiameters = diameterMm <= 16 ? 4 : 7;
            else if (deformationType == RebarDeformationType.Plain)
                mandrelDiameters = diameterMm < 20 ? 2.5 : 4;
            else
                mandrelDiameters = diameterMm < 20 ? 5 : 8;
            return mandrelDiameters * diameterMm / 2;
        }

        /// <summary>
        /// Нормативный радиус загиба для типа арматурного стержня в миллиметрах
        /// </summary>
        public double GetNormativeBendRadiusInMm(RebarBarType rebarBarType) =>
            GetNormativeBendRadiusInMm(rebarBarType.GetNominalDiameterInMm(), rebarBarType.DeformationType);

        /// <summary>
        /// Нормативный радиус загиба для выбранного типа арматуры в миллиметрах
        /// </summary>
        public double GetNormativeBendRadiusInMm(RebarBarTypeWrapper rebarBarTypeWrapper, RebarDeformationType deformationType) =>
            GetNormativeBendRadiusInMm(rebarBarTypeWrapper.NominalDiameterMm, deformationType);

        /// <summary>
        /// Увеличить диаметры загиба типа до нормативного, если они меньше (нужна открытая транзакция)
        /// </summary>
        /// <param name="rebarBarType">Тип арматурного стержня</param>
        /// <param name="showMessageIfFixRebarBend">Сообщить об исправлении (один раз для типа в сеансе работы)</param>
        public void CheckAndFixRebarBend(RebarBarType rebarBarType, bool showMessageIfFixRebarBend)
        {
            var normativeBendDiameter = (2 * GetNormativeBendRadiusInMm(rebarBarType)).MmToFt();
            var isFixed = false;
            if (rebarBarType.StandardBendDiameter < normativeBendDiameter - 1e-9)
            {
                rebarBarType.StandardBendDiameter = normativeBendDiameter;
                isFixed = true;
            }

            if (rebarBarType.StirrupTieBendDiameter < normativeBendDiameter - 1e-9)
            {
                rebarBarType.StirrupTieBendDiameter = normativeBendDiameter;
                isFixed = true;
            }

            if (isFixed && showMessageIfFixRebarBend && _showedErrors.Add(rebarBarType.Name))
            {
                MessageBox.Show(
                    $"{rebarBarType.Name}: {Math.Round(normativeBendDiameter.FtToMm(), 1)} {Language.GetCommonItem("mm")}",
                    MessageBoxIcon.Alert);
            }
        }

        /// <summary>
        /// Забыть сообщения, показанные в текущем сеансе работы
        /// </summary>
        public void ClearShowedErrors() => _showedErrors.Clear();
    }
}
