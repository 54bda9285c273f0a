/*
 * Duplicates a set of chosen Revit views, legends, schedules and view templates, then names and
 * adjusts each copy according to a Configuration. DuplicateViews drives everything: it opens one
 * TransactionGroup, commits each single copy in its own Transaction, and records warnings and
 * errors in a ResultService that is shown at the end. For each copy it calls the naming helpers
 * (CreateViewCopyNewName with SplitOldName, TryFindDigits and IncrementComplexNumbering), then the
 * post-processing helpers for templates, view range, parameters, and schedule filters and headers.
 * _configuration and _viewTemplates are set only at the start of DuplicateViews, so every private
 * helper that reads them depends on that call having run first. Created views accumulate in
 * NewViews, and the Abort flag is polled between views and between copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Services;
using ralriTro.Enums;
using ralriTro.Models;
using RenbeRia;
using RenbeRia.Utils;

namespace ralriTro.Services
{
    /// <summary>
    /// One instance is bound to one window and one document; NewViews is created in the constructor
    /// and never cleared here, so repeated DuplicateViews calls on the same instance append to it.
    /// </summary>
    internal class CopyService
    {
        private readonly MainWindow _mainWindow;
        private readonly Document _document;
        /// <summary>
        /// Assigned by DuplicateViews and null until then.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// Template names offered for selection; ApplyTemplate treats the first entry as the choice
        /// that applies no template.
        /// </summary>
        private ICollection<string> _viewTemplates;
        /// <summary>
        /// Receives each duplicated legend, schedule and non-template view; copies made through the
        /// template branch are not added.
        /// </summary>
        public List<View> NewViews;

        public CopyService(MainWindow mainWindow, Document doc)
        {
            _mainWindow = mainWindow;
            _document = doc;
            NewViews = new List<View>();
        }

        /// <summary>
        /// Polled before each view and before each copy, so setting it stops after the current
        /// copy; copies already committed are still merged by Assimilate.
        /// </summary>
        public bool Abort { get; set; }

        /// <summary>
        /// Makes CopyCount copies of every checked view, or fewer when copying onto upper levels.
        /// The counter i grows once per copy attempt across all views, so the progress value runs
        /// from 1 to the total number of copies. An exception for one view is recorded against that
        /// view's Id and stops its remaining copies, but the loop goes on with the next view.
        /// </summary>
        public void DuplicateViews(IReadOnlyCollection<BrowserView> checkedViews, Configuration configuration, ICollection<string> viewTemplates)
        {
            ViewPlan viewPlan = null;

            _viewTemplates = viewTemplates;
            _configuration = configuration;
            _mainWindow.SetProgressValue(0);
            // Resolved once and used for every copy that is not a legend, a schedule, a drafting
            // view or a level copy.
            var viewDuplicateOption = GetViewDuplicateOption();
            var i = 0;
            ResultService resultService = new ResultService();
            // The group merges all per-copy transactions into one undo step on Assimilate; its
            // name is the plugin's localized name.
            using (TransactionGroup transactionGroup = new TransactionGroup(_document, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                transactionGroup.Start();
            foreach (var browserView in checkedViews)
            {
                if (Abort)
                    break;

                try
                {
                        View existView = browserView.View;
                        // A non-empty NewName becomes the base of the copy name and makes
                        // CreateViewCopyNewName try the unnumbered name first.
                        bool isCustomName = !string.IsNullOrEmpty(browserView.NewName);
                        string oldName = isCustomName ? browserView.NewName : browserView.Name;

                        // Level copies apply only to plan views: levelsAbove holds the levels
                        // strictly higher than the view's level, lowest first, and copy number
                        // count is placed on levelsAbove[count].
                        List<Level> levelsAbove = null;
                        if (_configuration.IsCopyForNextLevel && existView is ViewPlan)
                        {
                            levelsAbove = GetLevelsAbove(existView.GenLevel);
                        }

                        // Example: three levels above and CopyCount 5 give copyCount 3 plus the
                        // warning below, with copies on the three higher levels in ascending
                        // order; no levels above gives copyCount 0.
                        int copyCount = levelsAbove != null
                            ? Math.Min(levelsAbove.Count, browserView.CopyCount)
                            : browserView.CopyCount;

                        if (levelsAbove != null && copyCount < browserView.CopyCount)
                        {
                            resultService.Add(string.Format(Language.GetItem("h94"), existView.Name, copyCount), ResultItemType.Warning);
                        }

                        // count is zero-based; schedules use count + 1 as the filter increment
                        // because every copy is made from the original, not from the previous
                        // copy.
                        for (var count = 0; count < copyCount; count++)
                        {
                            if (Abort)
                                break;

                            i++;
                            // Each copy has its own transaction; an exception or a continue leaves
                            // the using block without Commit, so only this copy is rolled back
                            // while earlier copies stay in the group.
                            using (var transaction = new Transaction(_document, "Copy view"))
                            {
                                transaction.Start();

                                _mainWindow.SetProgressText(Language.GetItem("h37") + ": " + browserView.Name);
                                _mainWindow.SetProgressValue(i);

                                switch (existView.ViewType)
                                {
                                    case ViewType.Legend:
                                        // Legends are always duplicated with detailing, whatever
                                        // option is configured.
                                        CheckViewCanDuplicate(existView, ViewDuplicateOption.WithDetailing);
                                        var idLegend = existView.Duplicate(ViewDuplicateOption.WithDetailing);
                                        if (idLegend != ElementId.InvalidElementId)
                                        {
                                            var newLegendView = (View)_document.GetElement(idLegend);
                                            NewViews.Add(newLegendView);
                                            // A temporary GUID name keeps the copy's automatic
                                            // name from counting as taken when
                                            // CreateViewCopyNewName checks candidates against
                                            // every view of this type.
                                            newLegendView.Name = System.Guid.NewGuid().ToString();

                                            // get new name
                                            var viewLegendNewName = CreateViewCopyNewName(oldName,
                                                newLegendView.ViewType,
                                                _configuration.LegendNamePrefix,
                                                _configuration.LegendNameSuffix,
                                                _configuration.LegendNameFindAndReplaceItems,
                                                isCustomName);
                                            // An empty name throws; the catch below records the
                                            // message, and the rollback discards this legend copy.
                                            if (string.IsNullOrEmpty(viewLegendNewName))
                                            {
                                                throw new InvalidOperationException(Language.GetItem("h43") + ": " + existView.Name);
                                            }

                                            if (_configuration.LegendResetTemporaryView)
                                                newLegendView.TemporaryViewModes.DeactivateAllModes();

                                            newLegendView.Name = viewLegendNewName;

                                            // Parameter find-and-replace runs only when
                                            // Command.IsFullVersion is true, while clearing runs
                                            // in either case.
                                            if (Command.IsFullVersion)
                                                FindAndReplaceInParameters(newLegendView, _configuration.LegendParameterFindAndReplaceParameterItems, resultService);
                                            ClearParameterValues(newLegendView, _configuration.ViewParameterClearParameterValueItems, resultService);
                                        }

                                        break;
                                    case ViewType.Schedule:
                                        // schedules can only be duplicated with the ViewDuplicateOption.Duplicate option
                                        var idSchedule = existView.Duplicate(ViewDuplicateOption.Duplicate);
                                        if (idSchedule != ElementId.InvalidElementId)
                                        {
                                            var newSchedule = (ViewSchedule)_document.GetElement(idSchedule);
                                            NewViews.Add(newSchedule);
                                            newSchedule.Name = System.Guid.NewGuid().ToString();

                                            // get new name
                                            var viewScheduleNewName = CreateViewCopyNewName(oldName,
                                                newSchedule.ViewType,
                                                _configuration.ScheduleNamePrefix,
                                                _configuration.ScheduleNameSuffix,
                                                _configuration.ScheduleNameFindAndReplaceItems,
                                                isCustomName);
                                            if (string.IsNullOrEmpty(viewScheduleNewName))
                                            {
                                                throw new InvalidOperationException(Language.GetItem("h12") + ": " + existView.Name);
                                            }

                                            newSchedule.Name = viewScheduleNewName;

                                            // Filters are incremented before find-and-replace, so
                                            // replacement items are matched against the already
                                            // incremented values; the first copy steps numbering
                                            // by 1, the second by 2, and so on.
                                            IncrementInScheduleFilters(newSchedule.Definition, count + 1);
                                            FindAndReplaceInScheduleFilters(newSchedule.Definition);
                                            FindAndReplaceInScheduleHeaders(newSchedule.Definition);
                                        }

                                        break;
                                    default:
                                        // Templates are copied as elements with a zero translation
                                        // instead of through View.Duplicate, and are then only
                                        // renamed and parameter-processed, without view range,
                                        // crop or template handling.
                                        if (existView.IsTemplate)
                                        {
                                            var idView = ElementTransformUtils.CopyElement(_document, existView.Id, XYZ.Zero).FirstOrDefault();
                                            if (idView != null && idView == ElementId.InvalidElementId)
                                                continue;

                                            var newView = (View)_document.GetElement(idView);
                                            newView.Name = System.Guid.NewGuid().ToString();

                                            // get new name
                                            var viewNewName = CreateViewCopyNewName(oldName,
                                                newView.ViewType,
                                                _configuration.ViewNamePrefix,
                                                _configuration.ViewNameSuffix,
                                                _configuration.ViewNameFindAndReplaceItems,
                                                isCustomName);
                                            if (string.IsNullOrEmpty(viewNewName))
                                            {
                                                throw new InvalidOperationException(Language.GetItem("h43") + ": " + existView.Name);
                                            }

                                            newView.Name = viewNewName;

                                            if (Command.IsFullVersion)
                                                FindAndReplaceInParameters(newView, _configuration.ViewParameterFindAndReplaceParameterItems, resultService);
                                            ClearParameterValues(newView, _configuration.ViewParameterClearParameterValueItems, resultService);
                                        }
                                        else
                                        {
                                            // Receives the id of the new view from whichever
                                            // creation path succeeds, and stays invalid until one
                                            // does.
                                            var viewTypeId = ElementId.InvalidElementId;
                                        // With level copies on, a new plan is created on
                                        // levelsAbove[count]; count is always below
                                        // levelsAbove.Count because copyCount was capped to it.
                                        if (_configuration.IsCopyForNextLevel && existView is ViewPlan)
                                        {
                                            viewPlan = existView as ViewPlan;
                                            if (viewPlan != null)
                                            {
                                                viewTypeId = GetViewCopyForLevel(viewPlan, levelsAbove[count]).Id;
                                            }
                                        }

                                            var duplicatedAsDependent = false;
                                            try
                                            {
                                                // Drafting views are always duplicated with
                                                // detailing.
                                                if (existView is ViewDrafting)
                                                {
                                                    CheckViewCanDuplicate(existView, ViewDuplicateOption.WithDetailing);
                                                    viewTypeId = existView.Duplicate(ViewDuplicateOption.WithDetailing);
                                                }
                                                else if (viewTypeId == ElementId.InvalidElementId)
                                                {
                                                    // Reached only when no level copy was made.
                                                    CheckViewCanDuplicate(existView, viewDuplicateOption);
                                                    viewTypeId = existView.Duplicate(viewDuplicateOption);
                                                    // Only a view made by Duplicate with the dependent
                                                    // option is marked, so dependent crop settings are
                                                    // applied only to that path and never to level
                                                    // copies or drafting views.
                                                    duplicatedAsDependent = viewDuplicateOption == ViewDuplicateOption.AsDependent;
                                                }
                                        }
                                        catch
                                        {
                                            // Duplication failures are swallowed here. With the
                                            // dependent option, a warning is added and the
                                            // fallback below retries with detailing; with other
                                            // options, viewTypeId stays invalid and the copy is
                                            // skipped by the continue further down.
                                            if (viewDuplicateOption == ViewDuplicateOption.AsDependent)
                                            {
                                                resultService.Add(
                                                    $"{Language.GetItem("h40")}: {existView.Name}" + Environment.NewLine + Language.GetItem("h41"),
                                                    ResultItemType.Warning);
                                            }
                                        }

                                            // Fallback: a view that could not become dependent is
                                            // copied with detailing instead, and
                                            // duplicatedAsDependent stays false, so the dependent
                                            // crop settings are not applied. A failure here is
                                            // rethrown as InvalidOperationException and ends this
                                            // view's copies.
                                            if (viewDuplicateOption == ViewDuplicateOption.AsDependent && viewTypeId == ElementId.InvalidElementId)
                                            {
                                                try
                                                {
                                                    viewTypeId = existView.Duplicate(ViewDuplicateOption.WithDetailing);
                                                }
                                                catch (Exception exception)
                                                {
                                                    throw new InvalidOperationException(Language.GetItem("h42") + ": " + exception.Message);
                                                }
                                            }

                                        // An invalid id here means duplication failed without the
                                        // dependent option; the copy is skipped and its
                                        // transaction is rolled back.
                                        if (viewTypeId == ElementId.InvalidElementId) continue;

                                        var newView = (View)_document.GetElement(viewTypeId);
                                        NewViews.Add(newView);
                                        // Same temporary GUID renaming as for legends, done before
                                        // the uniqueness search.
                                        newView.Name = System.Guid.NewGuid().ToString();

                                        // get new name
                                            var newViewName = CreateViewCopyNewName(oldName,
                                            newView.ViewType,
                                            _configuration.ViewNamePrefix,
                                            _configuration.ViewNameSuffix,
                                            _configuration.ViewNameFindAndReplaceItems,
                                            isCustomName);
                                            if (string.IsNullOrEmpty(newViewName))
                                            {
                                                throw new InvalidOperationException(Language.GetItem("h43") + ": " + existView.Name);
                                            }

                                            if (_configuration.ViewResetTemporaryView)
                                                newView.TemporaryViewModes.DeactivateAllModes();

                                            newView.Name = newViewName;

                                        // set new template
                                        ApplyTemplate(newView);

                                            // Annotation crop view parameter
                                            /* -1005094 ANNOTATION_CROP_ACTIVE - Обрезка для аннотирования видимой области */
                                            var existAnnotationCrop = existView.get_Parameter((BuiltInParameter)(-1005094));
                                            // The source's annotation crop setting is copied
                                            // whenever the source has that parameter; for
                                            // dependent copies, ChangeDependentViewParameters may
                                            // then switch it off.
                                            if (existAnnotationCrop != null)
                                                newView.get_Parameter((BuiltInParameter)(-1005094))?.Set(existAnnotationCrop.AsInteger());

                                            if (duplicatedAsDependent)
                                            ChangeDependentViewParameters(newView);

                                            // The configured offset is in millimetres and is
                                            // converted to feet, Revit's internal length unit, and
                                            // a "-" sign negates it. Example: 3000 with "-" gives
                                            // about -9.8425 ft, which lowers the top, cut and
                                            // bottom planes by 3 m; the view depth moves only when
                                            // OffsetViewDepth is set.
                                            if (_configuration.OffsetViewRange && newView is ViewPlan newPlanView)
                                            {
                                                var offset = NumericExtensions.MmToFt(_configuration.ViewRangeOrDepthOffsetValue);
                                                if (_configuration.ViewRangeOrDepthOffsetSign == "-")
                                                    offset *= -1;

                                                PlanViewRange viewRange = newPlanView.GetViewRange();

                                                viewRange.SetOffset(PlanViewPlane.TopClipPlane, viewRange.GetOffset(PlanViewPlane.TopClipPlane) + offset);
                                                viewRange.SetOffset(PlanViewPlane.CutPlane, viewRange.GetOffset(PlanViewPlane.CutPlane) + offset);
                                                viewRange.SetOffset(PlanViewPlane.BottomClipPlane, viewRange.GetOffset(PlanViewPlane.BottomClipPlane) + offset);

                                                if (_configuration.OffsetViewDepth)
                                                    viewRange.SetOffset(PlanViewPlane.ViewDepthPlane, viewRange.GetOffset(PlanViewPlane.ViewDepthPlane) + offset);

                                                // Only the offsets change; each plane keeps its
                                                // associated level, and the edited range takes
                                                // effect when written back here.
                                                newPlanView.SetViewRange(viewRange);
                                            }

                                            if (Command.IsFullVersion)
                                                FindAndReplaceInParameters(newView, _configuration.ViewParameterFindAndReplaceParameterItems, resultService);
                                            ClearParameterValues(newView, _configuration.ViewParameterClearParameterValueItems, resultService);
                                        }

                                        break;
                                }

                                transaction.Commit();
                            }
                        }
                    }
                    catch (InvalidOperationException exception)
                    {
                        // InvalidOperationException messages, including the localized ones built
                        // above, are shown as they are and tied to the source view's Id.
                        resultService.Add(exception.Message, browserView.View.Id.ToString(), ResultItemType.Error);
                    }
                    catch (Exception exception)
                    {
                        // Any other exception, such as an ArgumentException from
                        // IncrementComplexNumbering, gets the localized "h42" prefix.
                        resultService.Add(Language.GetItem("h42") + ": " + exception.Message, browserView.View.Id.ToString(), ResultItemType.Error);
                    }
                }
                // Assimilate runs even after Abort or per-view errors, merging all committed
                // copies into a single undo step.
                transactionGroup.Assimilate();
            }

            // The collected warnings and errors are shown once, after the group is closed.
            resultService.Show(_mainWindow, null, "; ");
        }

        /// <summary>
        /// Levels at exactly the same elevation as level are excluded, and the list is sorted
        /// lowest first, so copy number count goes to the count-th next level up.
        /// </summary>
        private List<Level> GetLevelsAbove(Level level)
        {
            return new FilteredElementCollector(_document)
                .OfClass(typeof(Level))
                .OfType<Level>()
                .Where(l => l.Elevation > level.Elevation)
                .OrderBy(l => l.Elevation)
                .ToList();
        }

        /// <summary>
        /// Creates a new plan of the same view family type on level. A template assigned to the
        /// source is assigned to the copy; otherwise the source's own template-controllable
        /// settings are applied. ApplyViewSettings then copies the remaining writable parameters
        /// and the crop box.
        /// </summary>
        private View GetViewCopyForLevel(View view, Level level)
        {
            ViewPlan newView = ViewPlan.Create(_document, view.GetTypeId(), level.Id);
            if (view.ViewTemplateId != ElementId.InvalidElementId)
            {
                newView.ViewTemplateId = view.ViewTemplateId;
            }
            else
            {
                newView.ApplyViewTemplateParameters(view);
            }
            ApplyViewSettings(view, newView);

            return newView;
        }

        /// <summary>
        /// Copies each writable source parameter onto the target parameter with the same definition
        /// and storage type. Parameters that are missing or read-only on the target, or that have
        /// another storage type, are skipped. One built-in parameter is excluded by id, and
        /// parameters with StorageType.None fall through the switch unchanged.
        /// </summary>
        private void ApplyViewSettings(View sourceView, View targetView)
        {
            if (sourceView == null || targetView == null) return;

            foreach (Parameter parameter in sourceView.Parameters)
            {
                if (parameter.Definition is InternalDefinition internalDefinition && internalDefinition.BuiltInParameter == (BuiltInParameter)(-1005112))
                    continue;

                if (parameter.IsReadOnly)
                    continue;

                Parameter targetParameter = targetView.get_Parameter(parameter.Definition);
                if (targetParameter == null || targetParameter.IsReadOnly || targetParameter.StorageType != parameter.StorageType)
                    continue;

                switch (parameter.StorageType)
                {
                    case StorageType.Integer:
                        targetParameter.Set(parameter.AsInteger());
                        break;
                    case StorageType.Double:
                        targetParameter.Set(parameter.AsDouble());
                        break;
                    case StorageType.String:
                        targetParameter.Set(parameter.AsString());
                        break;
                    case StorageType.ElementId:
                        targetParameter.Set(parameter.AsElementId());
                        break;
                }
            }

            // The crop box is copied only when it is active on the source; an inactive source crop
            // leaves the target's crop as created.
            if (sourceView.CropBoxActive)
            {
                targetView.CropBox = sourceView.CropBox;
                targetView.CropBoxActive = true;
            }
        }

        /// <summary>
        /// Unknown ViewCopyOptions values fall back to plain Duplicate.
        /// </summary>
        private ViewDuplicateOption GetViewDuplicateOption()
        {
            return _configuration.ViewCopyOptions switch
            {
                ViewCopyOptions.Duplicate => ViewDuplicateOption.Duplicate,
                ViewCopyOptions.WithDetailing => ViewDuplicateOption.WithDetailing,
                ViewCopyOptions.AsDependent => ViewDuplicateOption.AsDependent,
                _ => ViewDuplicateOption.Duplicate,
            };
        }

        /// <summary>
        /// Localized label for the cannot-duplicate message; an unrecognized option throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string GetDuplicateOptionName(ViewDuplicateOption duplicateOption)
        {
            return duplicateOption switch
            {
                ViewDuplicateOption.Duplicate => Language.GetItem("cb1"),
                ViewDuplicateOption.WithDetailing => Language.GetItem("cb2"),
                ViewDuplicateOption.AsDependent => Language.GetItem("cb3"),
                _ => throw new ArgumentOutOfRangeException(nameof(duplicateOption), duplicateOption, null),
            };
        }

        /// <summary>Check view for duplicate type</summary>
        /// <param name="existView">View</param>
        /// <param name="duplicateOption">Duplicate type</param>
        private void CheckViewCanDuplicate(View existView, ViewDuplicateOption duplicateOption)
        {
            // Throws InvalidOperationException, so DuplicateViews records the view under this
            // message rather than the generic prefix.
            if (!existView.CanViewBeDuplicated(ViewDuplicateOption.WithDetailing))
            {
                throw new InvalidOperationException(
                    string.Format(Language.GetItem("h74"), existView.Name, GetDuplicateOptionName(duplicateOption)));
            }
        }

        /// <summary>
        /// Builds a name that no view of viewType has yet. With NotUseNumeric or a custom name, it
        /// first tries prefix + replaced name + suffix; if that is taken, or in all other cases, it
        /// falls through to numbering and loops until a free name is found. Braces in the returned
        /// name are replaced by parentheses.
        /// </summary>
        private string CreateViewCopyNewName(string oldName, ViewType viewType, string prefix, string suffix, IList<FindAndReplace> findAndReplaceItems, bool isCustomName)
        {
            string newName;
            if (_configuration.NotUseNumeric || isCustomName)
            {
                newName = prefix + ViewNameWithFindAndReplace(oldName, findAndReplaceItems) + suffix;
                if (CheckForUniqViewName(newName, viewType))
                {
                    newName = newName.Replace("{", "(").Replace("}", ")");
                    return newName;
                }
            }

            // The separator is empty unless SeparateNumbering is set; SplitOldName uses only its
            // first character.
            var separator = _configuration.SeparateNumbering ? GetNumberingSeparator() : string.Empty;
            string numbering;
            string baseName;
            // Example with a space separator and numbering at the end: "Plan 05" splits into base
            // "Plan" and numbering "05", and the first free candidate from "Plan 06" upwards is
            // returned.
            if (_configuration.TryFindExistingNumbering) // try split
            {
                var viewName = ViewNameWithFindAndReplace(oldName, findAndReplaceItems);
                SplitOldName(viewName, separator, out numbering, out baseName);
            }
            else
            {
                // Starting from "0" gives the first candidate the number 1, for example "Plan 1"
                // with a space separator at the end, then "Plan 2" if that is taken.
                numbering = "0";
                baseName = ViewNameWithFindAndReplace(oldName, findAndReplaceItems);
            }

            // Ends only when a candidate is unused; each pass increments the numbering by one and
            // rescans the document's views of this type.
            while (true)
            {
                numbering = IncrementComplexNumbering(numbering);
                newName = _configuration.CreateSheetNameAddPosition == NumberingPosition.Start
                    ? $"{numbering}{separator}{prefix}{baseName}{suffix}"
                    : $"{prefix}{baseName}{suffix}{separator}{numbering}";
                if (CheckForUniqViewName(newName, viewType))
                {
                    newName = newName.Replace("{", "(").Replace("}", ")");
                    return newName;
                }
            }
        }

        /// <summary>
        /// Splits a name into the numbering to increment and the base text to keep. With a
        /// separator, the split is at its first character: the first occurrence when numbering is
        /// at the start, the last when it is at the end. Without a separator, the first or last
        /// digit run is taken, together with any text before it (start) or after it (end).
        /// </summary>
        private void SplitOldName(string oldName, string separator, out string numbering, out string baseName)
        {
            if (separator.Length > 0)
            {
                if (_configuration.CreateSheetNameAddPosition == NumberingPosition.Start)
                {
                    // Example: "03 Plan" with a space separator gives numbering "03" and base
                    // "Plan".
                    var splitIndex = oldName.IndexOf(separator.First());
                    if (splitIndex >= 0)
                    {
                        numbering = oldName.Substring(0, splitIndex);
                        baseName = oldName.Substring(splitIndex + 1);
                        return;
                    }
                }
                else // end
                {
                    // If the text after the last separator has no digits, for example "Floor plan"
                    // with a space, numbering becomes "plan". IncrementComplexNumbering then
                    // throws ArgumentException, which DuplicateViews reports as an error for the
                    // view.
                    var splitIndex = oldName.LastIndexOf(separator.First());
                    if (splitIndex >= 0)
                    {
                        numbering = oldName.Substring(splitIndex + 1);
                        baseName = oldName.Substring(0, splitIndex);
                        return;
                    }
                }

                // When the name contains no separator, numbering is empty, so the first candidate
                // gets the number 1; baseName is set after the if-else.
                numbering = string.Empty;
            }
            else // separator is not specified
            {
                if (_configuration.CreateSheetNameAddPosition == NumberingPosition.Start)
                {
                    // Example: "A12 Plan" gives prefix "A", digits "12" and base " Plan", so
                    // numbering becomes "A12" and increments to "A13". With no digits, the whole
                    // name becomes the base and numbering is empty.
                    if (TryFindDigits(oldName, true, out var prefix, out numbering, out baseName))
                    {
                        numbering = prefix + numbering;
                    }

                    return;
                }
                else // NumberingPosition.End
                {
                    // Example: "Plan 3b" gives base "Plan ", digits "3" and suffix "b", so
                    // numbering becomes "3b" and increments to "4b".
                    if (TryFindDigits(oldName, false, out baseName, out numbering, out var suffix))
                    {
                        numbering += suffix;
                    }

                    return;
                }
            }

            // separator is not found in name
            baseName = oldName;
        }

        /// <summary>
        /// Adds incrementValue to the last digit run, keeping the surrounding text and at least the
        /// original number of digits. Example: "05" gives "06", "A09" gives "A10" and "99" gives
        /// "100". Empty input returns incrementValue itself, input without digits throws
        /// ArgumentException, and a digit run beyond int range makes int.Parse throw
        /// OverflowException.
        /// </summary>
        private string IncrementComplexNumbering(string complexNumbering, int incrementValue = 1)
        {
            const string size = "D";
            if (complexNumbering == string.Empty)
                return incrementValue.ToString();

            if (TryFindDigits(complexNumbering, false, out var prefix, out var numbering, out var suffix))
            {
                return prefix + (int.Parse(numbering) + incrementValue).ToString(size + numbering.Length) + suffix;
            }

            throw new ArgumentException("There are no digits in complexNumbering");
        }

        /// <summary>
        /// First contiguous run of digits, or empty; for example, "a12b34" gives "12".
        /// </summary>
        private string GetFirstDigits(string s) => string.Join(string.Empty,
            s.SkipWhile(c => !char.IsDigit(c))
                .TakeWhile(char.IsDigit));

        /// <summary>
        /// Last contiguous run of digits, or empty; for example, "a12b34" gives "34".
        /// </summary>
        private string GetLastDigits(string s) => string.Join(string.Empty,
            s.Reverse()
                .SkipWhile(c => !char.IsDigit(c))
                .TakeWhile(char.IsDigit)
                .Reverse());

        /// <summary>Split string into prefix, digits and suffix</summary>
        /// <param name="s">Input string</param>
        /// <param name="start">If true, find first digits, else - last digits</param>
        /// <param name="prefix">Prefix</param>
        /// <param name="digits">Digits</param>
        /// <param name="suffix">Suffix</param>
        private bool TryFindDigits(string s, bool start, out string prefix, out string digits, out string suffix)
        {
            // Without digits, the whole string goes to suffix when searching from the start and to
            // prefix when searching from the end, so callers get it back as the base text.
            digits = start ? GetFirstDigits(s) : GetLastDigits(s);
            if (digits.Equals(string.Empty))
            {
                prefix = start ? string.Empty : s;
                suffix = start ? s : string.Empty;
                return false;
            }

            // The run is located by searching for its digit text: the first occurrence when
            // searching from the start, the last when searching from the end. Example: "ab12cd"
            // from the end gives prefix "ab", digits "12" and suffix "cd".
            var j = start ? s.IndexOf(digits) : s.LastIndexOf(digits);
            prefix = s.Substring(0, j);
            suffix = s.Substring(j + digits.Length);
            return true;
        }

        /// <summary>Get new view name with find and replace items</summary>
        /// <param name="viewName">Old view name</param>
        /// <param name="findAndReplaceItems">Find and replace items</param>
        private string ViewNameWithFindAndReplace(string viewName, IList<FindAndReplace> findAndReplaceItems)
        {
            // Valid items are applied in list order, each on the previous result, so the items a→b
            // followed by b→c turn "a" into "c".
            foreach (FindAndReplace item in findAndReplaceItems.Where(i => i.Valid))
            {
                viewName = viewName.Replace(item.ToFind, item.ToReplace);
            }
            return viewName;
        }

        /// <summary>Check whether a view with a given name exists</summary>
        /// <param name="name">The view name</param>
        /// <param name="viewType">The view type</param>
        /// <returns>True - ok, false - exist</returns>
        private bool CheckForUniqViewName(string name, ViewType viewType)
        {
            // Compares against every view of the same ViewType, templates included, by exact
            // case-sensitive name; the document is collected again on each call.
            var viewsList = new FilteredElementCollector(_document)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.ViewType == viewType)
                .ToList();
            return viewsList.All(view => view.Name != name);
        }

        /// <summary>
        /// Rewrites each filter value with ScheduleFiltersFindAndReplaceItems according to its
        /// kind. String values get chained text replacement; integer and double values take the
        /// replacement from the first item whose two sides both parse as numbers and whose find
        /// value matches. Each processed filter is written back by index with SetFilter.
        /// </summary>
        private void FindAndReplaceInScheduleFilters(ScheduleDefinition scheduleDefinition)
        {
            var filters = scheduleDefinition.GetFilters();

            for (var i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];
                if (filter.IsStringValue)
                {
                    string scheduleFilterValue = filter.GetStringValue();
                    foreach (var findAndReplaceItem in _configuration.ScheduleFiltersFindAndReplaceItems.Where(i => i.Valid))
                    {
                        scheduleFilterValue = scheduleFilterValue.Replace(findAndReplaceItem.ToFind, findAndReplaceItem.ToReplace);
                    }

                    filter.SetValue(scheduleFilterValue);
                    scheduleDefinition.SetFilter(i, filter);
                }
                else if (filter.IsIntegerValue)
                {
                    // A Yes/No field is detected through the definition of its ParameterElement; a
                    // field whose parameter id resolves to no ParameterElement is treated as a
                    // plain integer.
                    var field = scheduleDefinition.GetField(filter.FieldId);
                    var fieldDefinition = ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(field.ParameterId);
                    var definition = (fieldDefinition as ParameterElement)?.GetDefinition();
                    bool isYesNoParameter = false;
                    if (definition != null)
                    {
                        var dataType = definition.GetDataType();
                        if (dataType == SpecTypeId.Boolean.YesNo)
                            isYesNoParameter = true;
                    }

                    int scheduleFilterValue = filter.GetIntegerValue();
                    foreach (var findAndReplaceItem in _configuration.ScheduleFiltersFindAndReplaceItems.Where(i => i.Valid))
                    {
                        if (int.TryParse(findAndReplaceItem.ToFind, out var toFindInt) &&
                            int.TryParse(findAndReplaceItem.ToReplace, out var toReplaceInt))
                        {
                            if (scheduleFilterValue == toFindInt)
                            {
                                scheduleFilterValue = toReplaceInt;
                                break;
                            }
                        }
                    }

                    // A Yes/No filter keeps its old value when the replacement is neither 0 nor 1.
                    // Example: find "1" with replace "0" flips it, while replace "2" is skipped.
                    if (isYesNoParameter && scheduleFilterValue != 0 && scheduleFilterValue != 1)
                        continue;

                    filter.SetValue(scheduleFilterValue);
                    scheduleDefinition.SetFilter(i, filter);
                }
                else if (filter.IsDoubleValue)
                {
                    var scheduleFilterValue = filter.GetDoubleValue();
                    var field = scheduleDefinition.GetField(filter.FieldId);
                    // The field's parameter is looked up on the elements the schedule shows. When
                    // it is found, the find and replace numbers are read in that parameter's units
                    // and converted to internal units; otherwise they are compared as entered.
                    var parameter = FindParameter(field);

                    foreach (var findAndReplaceItem in _configuration.ScheduleFiltersFindAndReplaceItems.Where(i => i.Valid))
                    {
                        if (ModPlusAPI.IO.String.TryToDouble(findAndReplaceItem.ToFind, out var toFind) &&
                            ModPlusAPI.IO.String.TryToDouble(findAndReplaceItem.ToReplace, out var toReplace))
                        {
                            if (parameter != null)
                            {
                                toFind = UnitUtils.ConvertToInternalUnits(toFind, parameter.GetUnitTypeId());
                                toReplace = UnitUtils.ConvertToInternalUnits(toReplace, parameter.GetUnitTypeId());
                            }

                            // Values match within 0.0001 internal units, and the first matching
                            // item wins. Example: find "3000" with replace "3200" on a millimetre
                            // length turns a value of about 9.8425 ft into about 10.4987 ft.
                            if (Math.Abs(scheduleFilterValue - toFind) < 0.0001)
                            {
                                scheduleFilterValue = toReplace;
                                break;
                            }
                        }
                    }

                    filter.SetValue(scheduleFilterValue);
                    scheduleDefinition.SetFilter(i, filter);
                }
            }
        }

        /// <summary>
        /// Increments the numeric part of string filter values by incrementValue, using the first
        /// ScheduleFilterIncrementDataItems entry whose prefix and suffix frame an integer. Filters
        /// that match no entry, and filters that are not strings, are left as they are.
        /// </summary>
        private void IncrementInScheduleFilters(ScheduleDefinition scheduleDefinition, int incrementValue)
        {
            var filters = scheduleDefinition.GetFilters();

            for (var i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];
                if (filter.IsStringValue)
                {
                    string scheduleFilterValue = filter.GetStringValue();

                    foreach (var incrementFilterValue in _configuration.ScheduleFilterIncrementDataItems)
                    {
                        if (TrySplitFilterValue(scheduleFilterValue, incrementFilterValue, out var numbering))
                        {
                            // Example: "Floor 01" with prefix "Floor " and incrementValue 2
                            // becomes "Floor 03"; IncrementComplexNumbering keeps the zero
                            // padding.
                            scheduleFilterValue = incrementFilterValue.Prefix + IncrementComplexNumbering(numbering, incrementValue) + incrementFilterValue.Suffix;

                            filter.SetValue(scheduleFilterValue);
                            scheduleDefinition.SetFilter(i, filter);

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>Split filter string value into prefix, numbering and suffix</summary>
        /// <param name="filterValue">filter.GetStringValue()</param>
        /// <param name="incrementDataItem">ScheduleFilterIncrementData item</param>
        /// <param name="numbering">Numbering part</param>
        /// <returns>True - numbering is found, false - otherwise</returns>
        private bool TrySplitFilterValue(string filterValue, ScheduleFilterIncrementData incrementDataItem, out string numbering)
        {
            // A null prefix or suffix counts as empty, so an entry with neither matches any value
            // whose whole text parses as an integer.
            var prefix = incrementDataItem.Prefix ?? string.Empty;
            var suffix = incrementDataItem.Suffix ?? string.Empty;

            // The length check keeps the prefix and suffix from overlapping; "Floor 01" with
            // prefix "Floor " and an empty suffix leaves "01", which parses.
            if (filterValue.Length >= prefix.Length + suffix.Length
                && filterValue.StartsWith(prefix)
                && filterValue.EndsWith(suffix))
            {
                numbering = filterValue.Remove(0, prefix.Length);
                if (suffix.Length > 0)
                    numbering = numbering.Remove(numbering.Length - suffix.Length);
                // int.TryParse also accepts surrounding whitespace and a sign, so such text can
                // count as numbering.
                if (int.TryParse(numbering, out _))
                    return true;
            }

            numbering = string.Empty;
            return false;
        }

        /// <summary>
        /// Returns early when the item list is empty; otherwise every field's column heading gets
        /// the valid items applied in order.
        /// </summary>
        private void FindAndReplaceInScheduleHeaders(ScheduleDefinition scheduleDefinition)
        {
            if (!_configuration.ScheduleHeadersFindAndReplaceItems.Any())
                return;

            for (var i = 0; i < scheduleDefinition.GetFieldCount(); i++)
            {
                var field = scheduleDefinition.GetField(i);

                foreach (FindAndReplace findAndReplaceItem in _configuration.ScheduleHeadersFindAndReplaceItems.Where(i => i.Valid))
                {
                    field.ColumnHeading = field.ColumnHeading.Replace(findAndReplaceItem.ToFind, findAndReplaceItem.ToReplace);
                }
            }
        }

        /// <summary>
        /// Scans the elements visible in the schedule view and returns the first parameter whose Id
        /// equals the field's ParameterId; returns null when no shown element carries that
        /// parameter.
        /// </summary>
        private Parameter FindParameter(ScheduleField field)
        {
            foreach (var item in new FilteredElementCollector(field.Schedule.Document, field.Schedule.Id))
            {
                foreach (Parameter parameter in item.Parameters.OfType<Parameter>())
                {
                    if (parameter.Id == field.ParameterId)
                        return parameter;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces text in string-valued view parameters, using valid items only. A parameter that
        /// is missing or has a null string value is skipped silently, and a read-only one is
        /// reported as an error against the view's Id.
        /// </summary>
        private void FindAndReplaceInParameters(View view, IEnumerable<FindAndReplaceParameter> findAndReplaceParameters, ResultService resultService)
        {
            Parameter p;
            string pStr;
            foreach (FindAndReplaceParameter findReplaceParameter in
                findAndReplaceParameters.Where(p => p.Valid))
            {
                p = FindParameter(view, findReplaceParameter.Parameter);
                if (p != null && (pStr = p.AsString()) != null)
                {
                    if (!p.IsReadOnly)
                    {
                        bool f = p.Set(pStr.Replace(findReplaceParameter.ToFind, findReplaceParameter.ToReplace));
                    }
                    else
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("h97"), p.Definition.Name),
                            view.Id.ToString(),
                            ResultItemType.Error);
                    }
                }
            }
        }

        /// <summary>Clear parameter value</summary>
        /// <param name="view">Clearing view</param>
        /// <param name="findAndReplaceParameters">List of parameters values</param>
        /// <param name="resultService">The result service</param>
        private void ClearParameterValues(View view, IEnumerable<FindAndReplaceParameter> findAndReplaceParameters, ResultService resultService)
        {
            // Unlike find-and-replace, items are not filtered by Valid: every item whose parameter
            // is found on the view has its value set to an empty string, and read-only parameters
            // are reported.
            Parameter p = null;
            foreach (FindAndReplaceParameter findReplaceParameter in findAndReplaceParameters)
            {
                if (findReplaceParameter.Parameter != null && (p = FindParameter(view, findReplaceParameter.Parameter)) != null)
                {
                    if (!p.IsReadOnly)
                    {
                        p.Set(string.Empty);
                    }
                    else
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("h97"), p.Definition.Name),
                            view.Id.ToString(),
                            ResultItemType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Lookup order: the shared-parameter Guid when set, then the built-in parameter unless it
        /// is INVALID, then the name through LookupParameter.
        /// </summary>
        private Parameter FindParameter(View view, ViewParameter viewParameter)
        {
            return viewParameter.Guid != Guid.Empty
                ? view.get_Parameter(viewParameter.Guid)
                : viewParameter.BuiltInParameter != BuiltInParameter.INVALID ?
                    view.get_Parameter(viewParameter.BuiltInParameter) :
                    view.LookupParameter(viewParameter.Name);
        }

        /// <summary>
        /// The first template entry means keeping the copy as it is. Any other name must exactly
        /// match an existing template, or First throws InvalidOperationException, which
        /// DuplicateViews reports with its message. The template's parameters are applied before it
        /// is assigned.
        /// </summary>
        private void ApplyTemplate(View newView)
        {
            if (_configuration.SelectedViewTemplate != _viewTemplates.First())
            {
                View columnTemplate = new FilteredElementCollector(_document)
                    .OfClass(typeof(View)).Cast<View>().First(v => v.IsTemplate && v.Name == _configuration.SelectedViewTemplate);
                newView.ApplyViewTemplateParameters(columnTemplate);
                newView.ViewTemplateId = columnTemplate.Id;
            }
        }

        /// <summary>
        /// Called only for views duplicated as dependent. Each disabled option switches the
        /// matching crop setting off, and enabled options leave what the duplicate inherited.
        /// </summary>
        private void ChangeDependentViewParameters(View view)
        {
            if (!_configuration.DependentCropView)
                view.CropBoxActive = false;

            if (!_configuration.DependentCropRegionVisible)
                view.CropBoxVisible = false;

            // Annotation crop view parameter
            if (!_configuration.DependentAnnotationCrop)
                /* -1005094 ANNOTATION_CROP_ACTIVE - Обрезка для аннотирования видимой области */
                view.get_Parameter((BuiltInParameter)(-1005094))?.Set(0);
        }

        /// <summary>
        /// Maps the configured separator to a single character, which SplitOldName relies on; an
        /// unknown value throws ArgumentOutOfRangeException, and DuplicateViews reports it as an
        /// error for the view.
        /// </summary>
        private string GetNumberingSeparator()
        {
            return _configuration.NumberingSeparator switch
            {
                NumberingSeparator.Space => " ",
                NumberingSeparator.Dot => ".",
                NumberingSeparator.Dash => "-",
                NumberingSeparator.Sharp => "#",
                NumberingSeparator.DollarSign => "$",
                NumberingSeparator.Slash => "/",
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
