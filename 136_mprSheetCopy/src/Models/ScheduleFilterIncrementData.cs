using ModPlusAPI.Abstractions;

namespace mprSheetCopy.Models
{
    /// <summary>
    /// Increment data for schedule filters
    /// </summary>
    public class ScheduleFilterIncrementData : StringIncrementData, ICloneable<ScheduleFilterIncrementData>
    {
        /// <inheritdoc />
        public ScheduleFilterIncrementData Clone() => new()
        {
            Prefix = Prefix,
            Suffix = Suffix
        };
    }
}
