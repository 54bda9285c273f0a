/*
 * Builds an indented text log and named counters in memory, then writes the log to a fixed file in
 * the temp folder on Dispose. The constructor writes a header with the Revit version and the
 * current time. Line appends text, Count increments counters, and WriteSummary appends the
 * counters by name and the elapsed time. Enabled is static and shared by every instance; while it
 * is false, every method, Dispose included, does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.Windows;

namespace mprCommands.Services;

/// <summary>
/// Журнал обхода ленты. Ведётся, пока включён <see cref="Enabled"/>, и при
/// <see cref="Dispose"/> записывается в файл во временной папке.
/// </summary>
internal sealed class RibbonSnoopLogger : IDisposable
{
    private const string LogFileName = "mprCommands_ribbon_snoop.log";
    /// <summary>
    /// "\r\n" is tried first so a Windows line break becomes one space, not two, and each described
    /// item stays on a single log line.
    /// </summary>
    private static readonly Regex LineBreaks = new(@"\r\n|\t|\n|\r", RegexOptions.Compiled);

    private readonly StringBuilder _builder = new();
    private readonly Dictionary<string, int> _counters = new(StringComparer.Ordinal);
    /// <summary>
    /// Started at construction, so the time in the summary counts from the header onward.
    /// </summary>
    private readonly Stopwatch _timer = Stopwatch.StartNew();

    public RibbonSnoopLogger(string revitVersionNumber)
    {
        // The file name never varies, so each written log replaces the previous one.
        FilePath = Path.Combine(Path.GetTempPath(), LogFileName);
        Line(0, "=== mprCommands: обход ленты, Revit " + revitVersionNumber + " ===");
        Line(0, $"Дата: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        Line(0, string.Empty);
    }

    public string FilePath { get; }

    public static bool Enabled { get; set; } = true;

    public static string Describe(RibbonItem item)
    {
        if (item is null)
            return "<null>";
        string result = $"{item.GetType().Name} Id=\"{item.Id}\" Text=\"{Clean(item.Text)}\" Name=\"{Clean(item.Name)}\"";
        try
        {
            // Reading the state is guarded; a failure is recorded in the text instead of being
            // thrown.
            result += $" Visible={item.IsVisible} Enabled={item.IsEnabled}";
        }
        catch (Exception exception)
        {
            result += " <ошибка чтения состояния: " + exception.Message + ">";
        }

        return result;
    }

    public void Line(int indent, string message)
    {
        if (!Enabled) return;
        // Each indent level adds two spaces, so indent 3 gives 6 spaces; negative values are
        // treated as 0.
        _builder.Append(new string(' ', Math.Max(0, indent) * 2)).AppendLine(message);
    }

    public void Line(int indent, string counter, string message)
    {
        Line(indent, message);
        Count(counter);
    }

    public void Count(string name)
    {
        if (!Enabled) return;
        // The first call for a name stores 1, and later calls add one to the stored count.
        _counters[name] = _counters.TryGetValue(name, out int current) ? current + 1 : 1;
    }

    public void WriteSummary()
    {
        if (!Enabled) return;
        Line(0, string.Empty);
        Line(0, "==================== СВОДКА ====================");
        foreach (var pair in _counters.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            // Counts are right-aligned in six characters so the names line up.
            Line(0, $"{pair.Value,6}  {pair.Key}");
        }
        Line(0, $"Время обхода: {_timer.Elapsed}");
        Line(0, "================================================");
    }

    public void Dispose()
    {
        if (!Enabled) return;
        try
        {
            File.WriteAllText(FilePath, _builder.ToString(), Encoding.UTF8);
        }
        catch (Exception)
        {
            // Диагностика не должна мешать загрузке Revit.
        }
    }

    private static string Clean(string value)
    {
        return string.IsNullOrEmpty(value) ? string.Empty : LineBreaks.Replace(value, " ");
    }
}
