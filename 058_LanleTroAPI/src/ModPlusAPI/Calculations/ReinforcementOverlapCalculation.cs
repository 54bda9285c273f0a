namespace ModPlusAPI.Calculations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Длина анкеровки и длина нахлеста арматурного стержня по СП 63.13330 (п. 10.3.24 - 10.3.30):
    /// базовая длина анкеровки l0,an = Rs·d / (4·Rbond), Rbond = η1·η2·Rbt
    /// </summary>
    public class ReinforcementOverlapCalculation
    {
        /// <summary>
        /// Классы бетона и расчетное сопротивление бетона растяжению Rbt, МПа
        /// </summary>
        public static IReadOnlyDictionary<string, double> ConcreteClasses { get; } = new Dictionary<string, double>
        {
            { "B15", 0.75 }, { "B20", 0.9 }, { "B25", 1.05 }, { "B30", 1.15 }, { "B35", 1.3 },
            { "B40", 1.4 }, { "B45", 1.5 }, { "B50", 1.6 }, { "B55", 1.7 }, { "B60", 1.8 }
        };

        /// <summary>
        /// Классы арматуры и расчетное сопротивление арматуры растяжению Rs, МПа
        /// </summary>
        public static IReadOnlyDictionary<string, double> RebarClasses { get; } = new Dictionary<string, double>
        {
            { "A240", 210 }, { "A400", 350 }, { "A500", 435 }, { "A600", 520 }, { "B500", 415 }
        };

        /// <summary>
        /// Класс бетона
        /// </summary>
        public string ConcreteClass { get; set; } = "B25";

        /// <summary>
        /// Класс арматуры
        /// </summary>
        public string RebarClass { get; set; } = "A400";

        /// <summary>
        /// Номинальный диаметр стержня, мм
        /// </summary>
        public double Diameter { get; set; }

        /// <summary>
        /// Сжатый стержень (иначе - растянутый)
        /// </summary>
        public bool IsCompressed { get; set; }

        /// <summary>
        /// Отношение требуемой площади сечения арматуры к фактической (As,cal / As,ef)
        /// </summary>
        public double AreaRatio { get; set; } = 1.0;

        /// <summary>
        /// Базовая длина анкеровки l0,an, мм
        /// </summary>
        public double BaseAnchoringLength
        {
            get
            {
                // η1: 2,5 - горячекатаная арматура периодического профиля, 1,5 - гладкая (A240)
                var eta1 = RebarClass == "A240" ? 1.5 : 2.5;
                // η2: 1,0 - диаметр до 32 мм, 0,9 - 36 и 40 мм
                var eta2 = Diameter <= 32 ? 1.0 : 0.9;
                var rBond = eta1 * eta2 * ConcreteClasses[ConcreteClass];
                return RebarClasses[RebarClass] * Diameter / (4 * rBond);
            }
        }

        /// <summary>
        /// Требуемая длина анкеровки lan, мм: α·l0,an·As,cal/As,ef (α = 1,0 растянутые, 0,75 сжатые), но не менее
        /// 0,3·l0,an, 15d и 200 мм
        /// </summary>
        public double AnchoringLength
        {
            get
            {
                var l0 = BaseAnchoringLength;
                var alpha = IsCompressed ? 0.75 : 1.0;
                return new[] { alpha * l0 * AreaRatio, 0.3 * l0, 15 * Diameter, 200 }.Max();
            }
        }

        /// <summary>
        /// Требуемая длина нахлеста ll, мм: α·l0,an·As,cal/As,ef (α = 1,2 растянутые, 0,9 сжатые), но не менее
        /// 0,4·α·l0,an, 20d и 250 мм
        /// </summary>
        public double OverlapLength
        {
            get
            {
                var l0 = BaseAnchoringLength;
                var alpha = IsCompressed ? 0.9 : 1.2;
                return new[] { alpha * l0 * AreaRatio, 0.4 * alpha * l0, 20 * Diameter, 250 }.Max();
            }
        }

        /// <summary>
        /// Класс арматуры по имени типа арматурного стержня (например "18 А400"; буквы кириллицы и латиницы
        /// равнозначны) или null, если класс в имени не указан
        /// </summary>
        /// <param name="rebarName">Имя типа арматурного стержня</param>
        public static string GetRebarClass(string rebarName)
        {
            var name = (rebarName ?? string.Empty).ToUpperInvariant().Replace('А', 'A').Replace('В', 'B');
            return RebarClasses.Keys.FirstOrDefault(c => name.IndexOf(c, StringComparison.Ordinal) >= 0);
        }
    }
}
