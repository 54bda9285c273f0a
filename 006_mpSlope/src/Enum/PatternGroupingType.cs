#if NANOCAD
namespace solnoriaSlope.Enum
#else
namespace mpSlope.Enum
#endif
{
    /// <summary>
    /// Группировка штрихов созданной штриховки
    /// </summary>
    public enum PatternGroupingType
    {
        /// <summary>Без группировки</summary>
        None,

        /// <summary>Штрихи (и маска) объединяются в анонимную группу</summary>
        Group
    }
}
