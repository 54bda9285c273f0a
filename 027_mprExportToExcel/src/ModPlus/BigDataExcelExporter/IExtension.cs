/*
 * Contract with two Run overloads: one for a single schedule, one for an array of schedules with a
 * path.
 */
namespace ModPlus.BigDataExcelExporter
{
    /// <summary>
    /// Extends BookBuilder
    /// </summary>
    internal interface IExtension
    {
        void Run(ScheduleExportInfo schedule);

        void Run(ScheduleExportInfo[] scheduleWrappers, string path);
    }
}
