/*
 * Export contract: one schedule to its own file, or several to one workbook.
 */
namespace LanleTro.BigDataExcelExporter
{
    internal interface IExtension
    {
        void Run(ScheduleExportInfo schedule);

        void Run(ScheduleExportInfo[] scheduleWrappers, string path);
    }
}
