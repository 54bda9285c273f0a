#if NANOCAD
namespace solnoriaSlope.Enum
#else
namespace mpSlope.Enum
#endif
{
    /// <summary>
    /// Тип штриховки уклона: какие штрихи рисуются по линиям (см. PatternDrawer)
    /// </summary>
    public enum PatternType
    {
        /// <summary>Стандартный: длинные и короткие штрихи через один</summary>
        Standard,

        /// <summary>Обрыв: только длинные штрихи</summary>
        Cliff,

        /// <summary>Выработка: один длинный штрих на два коротких</summary>
        Mining,

        /// <summary>Укрепление: длинные и короткие штрихи с кружком через один</summary>
        Reinforced,

        /// <summary>Подпорная стенка: клиновидные штрихи</summary>
        Retaining
    }
}
