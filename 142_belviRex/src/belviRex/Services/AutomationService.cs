/*
 * Runs a parameter-processing job described by an XML string and returns "Success" or "Failed" as
 * text. Run refuses re-entry, parses the instruction and opens an optional per-run log. It then
 * hands off to Execute, which validates the instruction and active document, loads the
 * configuration file and resolves the configuration, strategies, rules, views and linked files it
 * names, runs ProcessingRunner and writes the report. Expected failures are raised as
 * AutomationFailedException and turned into "Failed" by Run. Interop values that a run replaces
 * are captured first and restored in Run's finally block.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.IO;
    using Models;
    using Models.Wrappers;

    /// <summary>
    /// Выполнение автоматизации RenbeRia.Mpr_Parametrization по команде из XML-дескриптора.
    /// </summary>
    internal static class AutomationService
    {
        /// <summary>
        /// Результат успешного проведения автоматизации в формате строки.
        /// </summary>
        public const string Success = "Success";

        /// <summary>
        /// Результат неуспешного проведения автоматизации в формате строки.
        /// </summary>
        public const string Failed = "Failed";

        /// <summary>
        /// Set while a run is in progress so that a nested call is refused; it is a plain static
        /// flag that Run clears in its finally block.
        /// </summary>
        private static bool _isRunning;

        /// <summary>
        /// Выполняет автоматизацию и возвращает его результат в формате строки.
        /// </summary>
        /// <param name="xml">XML-дескриптор автоматизации.</param>
        /// <returns>Результат выполнения — <see cref="Success"/> или <see cref="Failed"/>.</returns>
        public static string Run(string xml)
        {
            // A refused call returns before touching the flag, so the outer run still owns it and
            // clears it itself.
            if (_isRunning)
            {
                ProcessLog.Error(Language.GetItem("msg64"));
                return Failed;
            }

            _isRunning = true;
            // Starts as Failed and becomes Success only after Execute returns, so any exception
            // leaves the result as Failed.
            var result = Failed;
            // The snapshot is taken before Execute assigns any Interop values, so the finally
            // block can put back exactly what was there before the run.
            var interopState = InteropState.Capture();
            IDisposable runLog = null;
            try
            {
                var instruction = AutomationInstruction.Parse(xml);
                // Yields null when there is no UI application or active document; Validate reports
                // that case as an error instead of this line throwing.
                var document = RenbeRia.ModPlus.UiApplication?.ActiveUIDocument?.Document;
                // Computed once and shared by the log file and the report file, so both carry the
                // same document name and timestamp.
                var baseFileName = GetBaseFileName(document);
                // Started before the XML is logged, so the instruction text also lands in the
                // per-run file; this is null when no existing log folder is given.
                runLog = StartRunLog(instruction.LogFolder, baseFileName);
                ProcessLog.Info(Language.GetItem("msg68") + Environment.NewLine + xml);
                Execute(instruction, document, baseFileName);
                result = Success;
            }
            catch (AutomationFailedException e)
            {
                // These messages are written directly, without the generic prefix; the inner
                // exception is present when a report save or log start failed.
                ProcessLog.Error(e.Message, e.InnerException);
            }
            catch (UserException e)
            {
                ProcessLog.Error(string.Format(Language.GetItem("msg65"), e.Message));
            }
            catch (Exception e)
            {
                ProcessLog.Error(Language.GetItem("msg66"), e);
            }
            finally
            {
                // The final status line is logged before the run log is disposed, so it still
                // reaches the per-run file; the flag is cleared last.
                interopState.Restore();
                ProcessLog.Info(string.Format(Language.GetItem("msg67"), result));
                runLog?.Dispose();
                _isRunning = false;
            }

            return result;
        }

        private static void Execute(AutomationInstruction instruction, Document document, string baseFileName)
        {
            // Validate throws on any problem, so nothing below runs against an invalid instruction
            // or document.
            Validate(instruction, document);

            var isCheck = instruction.Mode == ProcessingMode.Check;
            var configurationFileName = GetConfigurationFileName(instruction);
            ProcessLog.Info(string.Format(Language.GetItem("msg69"), configurationFileName));

            var paletteData = PaletteSourceReader.Read(configurationFileName);
            // A file without configurations yields an empty list, which FindConfiguration then
            // reports as not found.
            var configurations = paletteData.Configurations ?? new List<Configuration>();
            var configuration = FindConfiguration(configurations, instruction, configurationFileName);
            ConfigurationPrepareService.Prepare(configuration);
            ProcessLog.Info(string.Format(Language.GetItem("msg70"), configuration.DisplayName, configuration.Id));

            // Strategy resolution can rewrite rule check marks on the configuration's own objects,
            // so it must run after Prepare and before the runner reads the rules.
            var strategies = GetStrategies(configuration, instruction);
            var selectionMode = GetSelectionMode(instruction, document);
            // Only SelectedViews mode receives an explicit list of views; View and Document modes
            // build the switcher from the mode alone.
            var viewSwitcher = selectionMode == SelectionMode.SelectedViews
                ? new ViewSwitcher(selectionMode, FindViews(document, instruction.Views))
                : new ViewSwitcher(selectionMode);
            // The instruction flag overrides the configuration's value; GetLinkTypeIds then either
            // narrows collection to named links or returns null.
            configuration.CollectFromLinkedFiles = instruction.CollectFromLinkedFiles;
            var linkTypeIds = GetLinkTypeIds(instruction);

            // A fresh CommonSettings object replaces the global one for this run and is filled
            // from the file only when the file supplies settings; InteropState restores the
            // previous object afterwards.
            Interop.CommonSettings = new CommonSettings();
            if (paletteData.CommonSettings != null)
                Interop.CommonSettings.SetFrom(paletteData.CommonSettings);
            Interop.FunctionNameMapEntries = paletteData.FunctionNameMapEntries ?? new List<belviRex.Formula.FunctionNameMapEntry>();
            try
            {
                // Any failure while sending statistics is swallowed, so usage reporting cannot
                // abort the run.
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
            }
            catch
            {
                // статистика не должна прерывать выполнение
            }

            // Progress goes to SilentProcessingProgress.Instance, and Check mode is passed through
            // as isCheck.
            var report = new ProcessingRunner(configuration, selectionMode, isCheck)
                .Run(strategies, viewSwitcher, linkTypeIds, SilentProcessingProgress.Instance);
            SaveReport(report, instruction, baseFileName, configuration);
        }

        /// <summary>
        /// Collects every problem before failing, so the log lists all of them at once. Instruction
        /// warnings are logged but never fail the run; parse errors come first, then folder checks,
        /// then the document check.
        /// </summary>
        private static void Validate(AutomationInstruction instruction, Document document)
        {
            foreach (var warning in instruction.Warnings)
                ProcessLog.Warning(warning);

            var errors = new List<string>(instruction.Errors);
            if (instruction.LogFolder is not null && !Directory.Exists(instruction.LogFolder))
                errors.Add(string.Format(Language.GetItem("msg71"), instruction.LogFolder));
            if (instruction.ResultFolder is not null && !Directory.Exists(instruction.ResultFolder))
                errors.Add(string.Format(Language.GetItem("msg72"), instruction.ResultFolder));
            // The document checks exclude each other, so at most one document error is added. A
            // document that is currently modifiable is refused.
            if (document == null)
                errors.Add(Language.GetItem("t229"));
            else if (document.IsFamilyDocument)
                errors.Add(Language.GetItem("t228"));
            else if (document.IsModifiable)
                errors.Add(Language.GetItem("msg73"));

            if (errors.Count == 0)
                return;

            foreach (var error in errors)
                ProcessLog.Error(error);
            // The message carries only the error count, because the individual errors were logged
            // just above. For example, a missing log folder plus a family document give two logged
            // errors and one exception with count 2.
            throw new AutomationFailedException(string.Format(Language.GetItem("msg74"), errors.Count));
        }

        /// <summary>
        /// An explicit file name in the instruction takes precedence; otherwise the name returned
        /// by PaletteSourceReader.ReadSourceFileName is used. In both cases the file must exist.
        /// </summary>
        private static string GetConfigurationFileName(AutomationInstruction instruction)
        {
            var fileName = instruction.ConfigurationFile;
            if (fileName is null)
            {
                fileName = PaletteSourceReader.ReadSourceFileName();
                if (string.IsNullOrEmpty(fileName))
                    throw new AutomationFailedException(Language.GetItem("msg75"));
            }

            if (!File.Exists(fileName))
                throw new AutomationFailedException(string.Format(Language.GetItem("msg76"), fileName));
            return fileName;
        }

        private static Configuration FindConfiguration(
            List<Configuration> configurations,
            AutomationInstruction instruction,
            string fileName)
        {
            // Without a configuration reference, the configuration comes from
            // CurrentConfigurationStore. Naming a configuration file without naming a
            // configuration is rejected.
            if (instruction.Configuration is null)
            {
                // Без файла конфигурации берется текущая из хранилища
                if (instruction.ConfigurationFile is not null)
                    throw new AutomationFailedException(Language.GetItem("msg77"));

                return CurrentConfigurationStore.Find(configurations)
                       ?? throw new AutomationFailedException(string.Format(Language.GetItem("msg78"), fileName));
            }

            var reference = instruction.Configuration;
            // An Id, when present, takes precedence over the name. Names are compared with
            // DisplayName using exact, case-sensitive string equality.
            var matches = reference.Id is { } id
                ? configurations.Where(c => c.Id == id).ToList()
                : configurations.Where(c => c.DisplayName == reference.Name).ToList();

            // Exactly one match is required. Duplicates fail instead of picking one, and the
            // message key depends on whether the Id or the name was ambiguous.
            if (matches.Count == 1)
                return matches[0];
            if (matches.Count == 0)
                throw new AutomationFailedException(string.Format(Language.GetItem("msg79"), reference, fileName));
            throw new AutomationFailedException(string.Format(
                Language.GetItem(reference.Id is null ? "msg80" : "msg115"),
                fileName,
                reference));
        }

        private static List<Strategy> GetStrategies(Configuration configuration, AutomationInstruction instruction)
        {
            List<Strategy> strategies;
            // When the instruction lists no strategies, the checked strategies are used with
            // whatever rules are currently checked on them.
            if (instruction.Strategies is null)
            {
                // Не указаны — используются отмеченные стратегии с отмеченными правилами
                strategies = configuration.Strategies.Where(s => s.IsChecked).ToList();
                if (strategies.Count == 0)
                    throw new AutomationFailedException(Language.GetItem("msg81"));
            }
            else
            {
                strategies = GetStrategiesFromInstruction(configuration, instruction.Strategies);
            }

            // For strategies listed in the instruction, the rule check marks have already been
            // rewritten at this point, so the logged rules are the ones that will run.
            ProcessLog.Info(string.Format(
                Language.GetItem("msg85"),
                string.Join("; ", strategies.Select(s => string.Format("\"{0}\" ({1})", s.GetDisplayName(), s.Id)))));
            foreach (var strategy in strategies)
                ProcessLog.Info(string.Format(
                    Language.GetItem("msg122"),
                    strategy.GetDisplayName(),
                    string.Join("; ", strategy.Rules.Where(r => r.IsChecked).Select(DescribeRule))));
            return strategies;
        }

        private static List<Strategy> GetStrategiesFromInstruction(
            Configuration configuration,
            List<AutomationInstruction.StrategyReference> references)
        {
            // Maps each selected strategy to the rules to run. A null value means the strategy
            // keeps its currently checked rules unchanged.
            var selection = new Dictionary<Strategy, HashSet<Rule>>();
            foreach (var reference in references)
            {
                foreach (var strategy in FindStrategies(configuration, reference.Strategy))
                {
                    var rules = reference.Rules is null ? null : FindRules(strategy, reference.Rules);
                    if (!selection.TryGetValue(strategy, out var existing))
                    {
                        selection.Add(strategy, rules);
                        continue;
                    }

                    ProcessLog.Warning(string.Format(Language.GetItem("msg121"), strategy.GetDisplayName()));
                    // A strategy selected twice triggers a warning and gets the union of both rule
                    // sets, with a null side standing for its currently checked rules. For
                    // example, rules {1, 2} merged with a reference that lists no rules, on a
                    // strategy where rule 5 is checked, gives {1, 2, 5}.
                    var merged = new HashSet<Rule>(existing ?? strategy.Rules.Where(r => r.IsChecked));
                    merged.UnionWith(rules ?? strategy.Rules.Where(r => r.IsChecked));
                    selection[strategy] = merged;
                }
            }

            // Check marks are rewritten in place so that exactly the selected rules are checked.
            // Entries with a null value are skipped and keep their marks.
            foreach (var pair in selection.Where(p => p.Value != null))
            {
                foreach (var rule in pair.Key.Rules)
                    rule.IsChecked = pair.Value.Contains(rule);
            }

            // The result follows the configuration's order rather than the instruction's, and it
            // includes a strategy even if it is unchecked in the configuration.
            var strategies = configuration.Strategies.Where(selection.ContainsKey).ToList();
            // This is reached when no reference matched anything, because each individual miss
            // only produced a warning.
            if (strategies.Count == 0)
                throw new AutomationFailedException(Language.GetItem("msg84"));
            return strategies;
        }

        /// <summary>
        /// An Id lookup fails on duplicates and only warns on a miss. A name lookup warns on both
        /// and returns every match, so one name can select several strategies.
        /// </summary>
        private static List<Strategy> FindStrategies(Configuration configuration, AutomationInstruction.ItemReference<Guid> reference)
        {
            if (reference.Id is { } id)
            {
                var matches = configuration.Strategies.Where(s => s.Id == id).ToList();
                if (matches.Count > 1)
                    throw new AutomationFailedException(string.Format(Language.GetItem("msg116"), id));
                if (matches.Count == 0)
                    ProcessLog.Warning(string.Format(Language.GetItem("msg82"), id));
                return matches;
            }

            // A strategy matches by its own Name when that is non-empty, or by its display name.
            var byName = configuration.Strategies
                .Where(s => (!string.IsNullOrEmpty(s.Name) && s.Name == reference.Name) ||
                            s.GetDisplayName() == reference.Name)
                .ToList();
            if (byName.Count == 0)
                ProcessLog.Warning(string.Format(Language.GetItem("msg82"), reference.Name));
            else if (byName.Count > 1)
                ProcessLog.Warning(string.Format(Language.GetItem("msg83"), reference.Name));
            return byName;
        }

        /// <summary>
        /// Matches for each reference are unioned, so naming the same rule twice is harmless.
        /// Duplicate Ids are fatal, duplicate names only warn, and empty rule names never match by
        /// name. The method fails only if no rule matched at all.
        /// </summary>
        private static HashSet<Rule> FindRules(Strategy strategy, List<AutomationInstruction.ItemReference<int>> references)
        {
            var strategyName = strategy.GetDisplayName();
            var result = new HashSet<Rule>();
            foreach (var reference in references)
            {
                List<Rule> matches;
                if (reference.Id is { } id)
                {
                    matches = strategy.Rules.Where(r => r.Id == id).ToList();
                    if (matches.Count > 1)
                        throw new AutomationFailedException(string.Format(Language.GetItem("msg117"), strategyName, id));
                }
                else
                {
                    matches = strategy.Rules.Where(r => !string.IsNullOrEmpty(r.Name) && r.Name == reference.Name).ToList();
                    if (matches.Count > 1)
                        ProcessLog.Warning(string.Format(Language.GetItem("msg119"), reference.Name, strategyName));
                }

                if (matches.Count == 0)
                    ProcessLog.Warning(string.Format(Language.GetItem("msg118"), reference, strategyName));
                result.UnionWith(matches);
            }

            if (result.Count == 0)
                throw new AutomationFailedException(string.Format(Language.GetItem("msg120"), strategyName));
            return result;
        }

        /// <summary>
        /// Rule 3 named "Walls" is described as 3 "Walls"; an unnamed rule 3 is described as 3.
        /// </summary>
        private static string DescribeRule(Rule rule) =>
            string.IsNullOrEmpty(rule.Name) ? rule.Id.ToString() : string.Format("{0} \"{1}\"", rule.Id, rule.Name);

        /// <summary>
        /// Precedence is the CurrentView flag, then a Views list, otherwise the whole document.
        /// When both CurrentView and Views are given, the current view is used and the list is
        /// ignored.
        /// </summary>
        private static SelectionMode GetSelectionMode(AutomationInstruction instruction, Document document)
        {
            if (instruction.CurrentView)
            {
                // If there is no active graphical view, the run fails.
                var view = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
                if (view == null)
                    throw new AutomationFailedException(Language.GetItem("msg86"));

                ProcessLog.Info(string.Format(
                    Language.GetItem("msg87"),
                    string.Format("{0} \"{1}\" ({2})", SelectionMode.View.GetDisplayName(), view.Name, view.Id)));
                return SelectionMode.View;
            }

            if (instruction.Views is not null)
            {
                ProcessLog.Info(string.Format(Language.GetItem("msg87"), SelectionMode.SelectedViews.GetDisplayName()));
                return SelectionMode.SelectedViews;
            }

            ProcessLog.Info(string.Format(
                Language.GetItem("msg87"),
                SelectionMode.Document.GetDisplayName() + " \"" + document.Title + "\""));
            return SelectionMode.Document;
        }

        private static List<View> FindViews(Document document, List<string> patterns)
        {
            // Candidate views are non-template views of the listed types, sorted by name so that
            // matches and log lines come out in a stable order.
            var views = new FilteredElementCollector(document)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(IsProcessableView)
                .OrderBy(v => v.Name, new OrdinalStringComparer())
                .ToList();

            var result = new List<View>();
            foreach (var pattern in patterns)
            {
                // An exact name should hit exactly one view, so zero or several matches produce a
                // warning; a mask warns only when nothing matches.
                var isMask = IsViewMask(pattern);
                var matched = views.Where(CreateViewNameMatcher(pattern)).ToList();
                if (matched.Count == 0)
                {
                    ProcessLog.Warning(string.Format(Language.GetItem(isMask ? "msg123" : "msg88"), pattern));
                }
                else if (matched.Count > 1 && !isMask)
                {
                    ProcessLog.Warning(string.Format(Language.GetItem("msg89"), pattern, matched.Count));
                }

                // A view matched by several patterns is added once. The result is ordered by
                // pattern first, then by name within each pattern.
                foreach (var view in matched.Where(v => !result.Contains(v)))
                    result.Add(view);
            }

            if (result.Count == 0)
                throw new AutomationFailedException(Language.GetItem("msg90"));
            ProcessLog.Info(string.Format(
                Language.GetItem("msg91"),
                string.Join("; ", result.Select(v => string.Format("\"{0}\" ({1}, {2})", v.Name, v.ViewType, v.Id)))));
            return result;
        }

        private static bool IsViewMask(string pattern) =>
            pattern.IndexOfAny(new[] { '*', '?' }) >= 0;

        /// <summary>
        /// Exact names compare ignoring case under the current culture. A mask becomes an anchored
        /// regex: "Plan*" becomes ^Plan.*$, and "Level ?" becomes ^Level\ .$, which matches "Level
        /// 1" but not "Level 10".
        /// </summary>
        private static Func<View, bool> CreateViewNameMatcher(string pattern)
        {
            if (!IsViewMask(pattern))
                return v => string.Equals(v.Name, pattern, StringComparison.CurrentCultureIgnoreCase);

            var regex = new Regex(
                "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            return v => regex.IsMatch(v.Name);
        }

        private static bool IsProcessableView(View view) =>
            !view.IsTemplate &&
            view.ViewType is ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.Elevation or ViewType.ThreeD or
                ViewType.DrawingSheet or ViewType.DraftingView or ViewType.Legend or ViewType.EngineeringPlan or
                ViewType.AreaPlan or ViewType.Section or ViewType.Detail;

        /// <summary>
        /// Null is returned both when linked-file collection is off and when no link list is given.
        /// A link list supplied while collection is off only produces a warning.
        /// </summary>
        private static List<ElementId> GetLinkTypeIds(AutomationInstruction instruction)
        {
            if (!instruction.CollectFromLinkedFiles)
            {
                if (instruction.LinkedFiles is not null)
                    ProcessLog.Warning(Language.GetItem("msg92"));
                return null;
            }

            if (instruction.LinkedFiles is null)
                return null;

            var linkTypes = SelectionService.GetRevitLinkTypes().ToList();
            var result = new List<ElementId>();
            foreach (var fileName in instruction.LinkedFiles)
            {
                // Both sides lose a trailing ".rvt" and compare ignoring case, so "Site.RVT"
                // matches a link type named "site.rvt" or "Site".
                var name = WithoutRvtExtension(fileName);
                var matched = linkTypes
                    .Where(t => string.Equals(WithoutRvtExtension(t.Name), name, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                if (matched.Count == 0)
                    ProcessLog.Warning(string.Format(Language.GetItem("msg93"), fileName));
                // Ids are deduplicated across file names, so two names for the same link add it
                // once.
                result.AddRange(matched.Select(t => t.Id).Where(id => !result.Contains(id)));
            }

            // The run fails only when every listed name was missing; partial misses only warn.
            if (result.Count == 0)
                throw new AutomationFailedException(Language.GetItem("msg94"));
            ProcessLog.Info(string.Format(
                Language.GetItem("msg95"),
                string.Join("; ", linkTypes.Where(t => result.Contains(t.Id)).Select(t => "\"" + t.Name + "\""))));
            return result;
        }

        /// <summary>
        /// Strips only a trailing ".rvt" in any case; "Model.rvt" becomes "Model", and
        /// "Model.rvt.bak" stays unchanged.
        /// </summary>
        private static string WithoutRvtExtension(string name) =>
            name.EndsWith(".rvt", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;

        private static void SaveReport(
            Models.Report.Report report,
            AutomationInstruction instruction,
            string baseFileName,
            Configuration configuration)
        {
            var format = instruction.ResultFormat;
            // When Excel is requested but the report cannot be exported to Excel, the method warns
            // and falls back to text. The file extension follows the final format.
            if (format == AutomationResultFormat.Excel && !report.CanExportToExcel)
            {
                ProcessLog.Warning(Language.GetItem("msg34") + ". " + Language.GetItem("msg96"));
                format = AutomationResultFormat.Txt;
            }

            // The configuration name is sanitised before it is appended. For example, base
            // "Tower_<stamp>" with configuration "A/B" in text format gives
            // "Tower_<stamp>_A_B.txt", or a numbered variant if that file exists.
            var fileName = GetUniqueFileName(
                instruction.ResultFolder,
                baseFileName + "_" + ToFileNamePart(configuration.DisplayName),
                format == AutomationResultFormat.Excel ? ".xlsx" : ".txt");
            // A save failure is wrapped with the file name, and the original exception is kept as
            // the inner exception so that Run logs both.
            try
            {
                if (format == AutomationResultFormat.Excel)
                    report.SaveToExcel(fileName);
                else
                    report.SaveToTxt(fileName);
            }
            catch (Exception e)
            {
                throw new AutomationFailedException(string.Format(Language.GetItem("msg97"), fileName), e);
            }

            ProcessLog.Info(string.Format(Language.GetItem("msg98"), fileName));
        }

        /// <summary>
        /// A missing folder here just means no per-run log. Validate reports that same folder as an
        /// error later, after logging has already started without a file.
        /// </summary>
        private static IDisposable StartRunLog(string logFolder, string baseFileName)
        {
            if (logFolder is null || !Directory.Exists(logFolder))
                return null;

            var fileName = GetUniqueFileName(logFolder, baseFileName, ".log");
            try
            {
                return ProcessLog.StartRunLog(fileName);
            }
            catch (Exception e)
            {
                throw new AutomationFailedException(string.Format(Language.GetItem("msg99"), fileName), e);
            }
        }

        /// <summary>
        /// Falls back to "belviRex" when there is no document. The timestamp uses local time with
        /// one-second resolution, so two runs in the same second rely on GetUniqueFileName.
        /// </summary>
        private static string GetBaseFileName(Document document)
        {
            var name = document == null ? "belviRex" : WithoutRvtExtension(document.Title);
            return string.Format("{0}_{1:yyyyMMdd_HHmmss}", ToFileNamePart(name), DateTime.Now);
        }

        /// <summary>
        /// Tries name.ext first, then name_2.ext, name_3.ext and so on until a free name is found.
        /// If "X.log" and "X_2.log" exist, the result is "X_3.log".
        /// </summary>
        private static string GetUniqueFileName(string folder, string name, string extension)
        {
            var fileName = Path.Combine(folder, name + extension);
            for (var i = 2; File.Exists(fileName); i++)
            {
                fileName = Path.Combine(folder, string.Format("{0}_{1}{2}", name, i, extension));
            }

            return fileName;
        }

        /// <summary>
        /// Each character that is invalid in a file name becomes '_', and surrounding whitespace is
        /// trimmed afterwards.
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray()).Trim();
        }

        /// <summary>
        /// Marks failures whose message is already written for the log, so Run prints it as is
        /// rather than under the generic unexpected-error message.
        /// </summary>
        private sealed class AutomationFailedException : Exception
        {
            public AutomationFailedException(string message, Exception innerException = null)
                : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// Holds the three Interop values that a run may replace, so they can be put back whether
        /// the run succeeds or fails.
        /// </summary>
        private sealed class InteropState
        {
            private Configuration _currentConfiguration;
            private CommonSettings _commonSettings;
            private List<belviRex.Formula.FunctionNameMapEntry> _functionNameMapEntries;

            public static InteropState Capture() => new()
            {
                _currentConfiguration = Interop.CurrentConfiguration,
                _commonSettings = Interop.CommonSettings,
                _functionNameMapEntries = Interop.FunctionNameMapEntries
            };

            /// <summary>
            /// Writes back the captured references exactly as they were, including nulls.
            /// </summary>
            public void Restore()
            {
                Interop.CurrentConfiguration = _currentConfiguration;
                Interop.CommonSettings = _commonSettings;
                Interop.FunctionNameMapEntries = _functionNameMapEntries;
            }
        }
    }
}
