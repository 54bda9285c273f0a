using obmeRio.Enums;

namespace obmeRio.Strategies
{
    /// <summary>
    /// Статическая фабрика — не требует инициализации и не может быть null
    /// </summary>
    public static class PathReplacementStrategyFactory
    {
        /// <summary>
        /// Both strategies are stateless, so one shared instance of each serves every caller.
        /// </summary>
        private static readonly NormalPathReplacementStrategy _normalStrategy = new();
        private static readonly MaskPathReplacementStrategy _maskStrategy = new();

        /// <summary>
        /// Unknown modes fall back to plain replacement instead of throwing.
        /// </summary>
        public static IPathReplacementStrategy GetStrategy(RewriteMode mode) => mode switch
        {
            RewriteMode.Normal => _normalStrategy,
            RewriteMode.Mask => _maskStrategy,
            _ => _normalStrategy
        };
    }

}
