/*
 * Bundles the schedules to export with the chosen settings. The constructor gives each schedule a
 * sheet name straight away, in list order. Each name is checked against the names already set on
 * the other wrappers, and a clash gets a numbered suffix. FileInfo, ScheduleFileInfo and Result
 * are filled in later by callers.
 */
namespace mprExportToExcel.Model;

public class ExportOptions
{
    internal ExportOptions(List<ScheduleWrapper> schedules, GeneralSettings settings)
    {
        Schedules = schedules;
        Settings = settings;
        ProduceSheetNames();
    }
    
    internal FileInfo? FileInfo { get; set; }

    internal ScheduleFileInfo? ScheduleFileInfo { get; set; }

    internal List<ScheduleWrapper> Schedules { get; }

    internal GeneralSettings Settings { get; }

    internal mprExportToExcel.Enum.ReturnValue Result { get; set; }

    private void ProduceSheetNames()
    {
        foreach (var schedule in Schedules)
        {
            schedule.ExportInfo.SheetName = CreateSheetName(schedule);    
        }
    }
    
    /// <summary>
    /// Control characters are dropped and the characters : \ / ? * [ ] become spaces. A name over
    /// 31 characters keeps its first 28 and adds "...". A clash retries from index 1, so "Doors"
    /// gives "Doors (1)". A long name at index 2 keeps 24 characters plus "... (2)", which is 31 in
    /// all. The comparison is ordinal and case-sensitive, and the method throws once index passes
    /// maxAttempts.
    /// </summary>
    private string CreateSheetName(ScheduleWrapper scheduleWrapper, int maxAttempts = 1024)
    {
        // clean dangerous characters
        var name = scheduleWrapper.Name ?? string.Empty;
        name = new string(name.Where(c => !char.IsControl(c)).ToArray());
        var regex = new System.Text.RegularExpressions.Regex(
            "[:\\\\/?*\\[\\]]",
            System.Text.RegularExpressions.RegexOptions.Compiled);
        name = regex.Replace(name, " ");
        name = name.Trim();
        
        if (string.IsNullOrEmpty(name))
            name = "Sheet";

        var cleanName = name.Length > 31 ? name.Substring(0, 28) + "..." : name;

        var usedNames = Schedules
            .Where(x => x.SheetName != null && !x.Equals(scheduleWrapper))
            .ToList();

        var index = 1;
        while (usedNames.Any(x => x.SheetName.Equals(cleanName)))
        {
            if (index > maxAttempts)
                throw new InvalidOperationException("Failed to generate unique sheet name.");

            var indexLength = index.ToString().Length;
            cleanName = name.Length + 6 + indexLength > 31 ?  $"{name.Substring(0, 25 - indexLength)}... ({index})" : $"{name} ({index})";
            
            index++;
        }

        return cleanName;
    }
}
