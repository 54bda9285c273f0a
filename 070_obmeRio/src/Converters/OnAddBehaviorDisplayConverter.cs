/*
 * Provides localized labels for the two add-link behaviours to the shared enum display converter;
 * when converting back, only a label from this map yields a value, and any other text throws
 * NotSupportedException.
 */
using System.Collections.Generic;
using obmeRio.Enums;
using ModPlusAPI;

namespace obmeRio.Converters
{
    /// <summary>
    /// Converter for display <see cref="OnAddBehaviorType"/> value
    /// </summary>
    public class OnAddBehaviorDisplayConverter : EnumDisplayConverter<OnAddBehaviorType>
    {
        public OnAddBehaviorDisplayConverter()
            : base(new Dictionary<OnAddBehaviorType, string>
            {
                { OnAddBehaviorType.LoadImmediately, Language.GetItem("onAddLoadImmediately") },
                { OnAddBehaviorType.AddUnloaded, Language.GetItem("onAddAddUnloaded") }
            })
        {
        }
    }
}
