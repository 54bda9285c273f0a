/*
 * Moves strategies between the in-memory model and Excel worksheets, in both directions. Export
 * writes a fixed information block (type and brush, name, description, data source), then a header
 * row, a pre-filter row, a filter row, and one row per rule. A rule's formula fields after the
 * first go on the rows that follow it. Import reads the same layout: it locates the optional rows,
 * finds each column through a running offset `i` whose steps match the export order, and collects
 * problems in a `ResultService` that is shown once at the end. Column order in `GetHeaders`,
 * `GetForExport`, `GetFiltersRowForExport` and `GetRules` must change together, or imported values
 * end up in the wrong properties.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Enums;
    using Formula;
    using RenbeRia;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.Models.Excel;
    using ModPlusAPI.Services;
    using Models.DataSource;
    using RenbeRia.Enums;
    using RenbeRia.Utils;
    using Excel = ModPlusAPI.Services.ExcelService;
    using Language = ModPlusAPI.Language;

    /// <summary>
    /// Сервис выгрузки и загрузки стратегий и конфигураций в файл Excel
    /// </summary>
    internal class ExcelImportExportService
    {
        // Markers in the first cell of the strategy filter rows.
        private const string StrategyFiltersRowMarker = "SF";
        /// <summary>
        /// Import uses these markers to sort filter rows: a first cell equal to this value,
        /// ignoring case, sets the pre-filters. Any other non-numeric first cell, including the
        /// filters marker, sets the strategy filters.
        /// </summary>
        private const string StrategyPreFiltersRowMarker = "SPF";

        /// <summary>
        /// Выгрузить стратегию в файл Excel
        /// </summary>
        /// <param name="strategy">Стратегия</param>
        public void Export(Strategy strategy)
        {
            // The save dialog gives null when the user cancels it, so nothing is written.
            var fileName = GetFileName(strategy.GetDisplayName());
            if (string.IsNullOrEmpty(fileName))
                return;

            // Names the single worksheet after the strategy type name, not after the strategy's
            // own name.
            var sheetData = GetExcelSheetData(strategy, strategy.Definition.StrategyTypeName);
            Excel.SaveData(fileName, sheetData, true);
        }

        /// <summary>
        /// Выгрузить конфигурацию в файл Excel
        /// </summary>
        /// <param name="configuration">Конфигурация</param>
        public void Export(Configuration configuration)
        {
            // A configuration with no name falls back to the localized common "configuration"
            // item, so the suggested file name is never just ".xlsx".
            var name = configuration.Name;
            if (string.IsNullOrEmpty(name))
                name = Language.GetCommonItem("configuration");

            var fileName = GetFileName(name);
            if (string.IsNullOrEmpty(fileName))
                return;

            var sheetsData = new List<ExcelSheetData>();

            // Each strategy gets its own worksheet; repeated names get a numbered suffix.
            var usedSheetNames = new HashSet<string>();

            // Each strategy is one worksheet. Import() later reads every sheet back as a separate
            // strategy.
            foreach (var strategy in configuration.Strategies)
            {
                var sheetName = strategy.Definition.StrategyTypeName;
                var suffix = 1;
                // HashSet.Add returns false for a name already taken. For three strategies of type
                // "A" this gives "A", "A 1" and "A 2". The comparison is case-sensitive and the
                // names are not passed through `MakeUniqueSheetName`.
                while (!usedSheetNames.Add(sheetName))
                {
                    sheetName = $"{strategy.Definition.StrategyTypeName} {suffix}";
                    suffix++;
                }

                sheetsData.Add(GetExcelSheetData(strategy, sheetName));
            }

            Excel.SaveData(fileName, sheetsData, true);
        }

        /// <summary>
        /// Импорт правил из файла Excel в стратегию
        /// </summary>
        public List<Rule> Import(
            StrategyType targetStrategyType,
            out string name,
            out string description,
            out string dataSourceFullFileName,
            out string dataSourceSheetName,
            out ElementApplyFilter strategySourceElementFilter,
            out ElementApplyFilter strategyTargetElementFilter,
            out ElementApplyFilter strategySourceElementPreFilter,
            out ElementApplyFilter strategyTargetElementPreFilter,
            out string strategyBrushName)
        {
            // Every out value starts as null, so an early return with no sheet data leaves all of
            // them null for the caller.
            name = null;
            description = null;
            dataSourceFullFileName = null;
            dataSourceSheetName = null;
            strategySourceElementFilter = null;
            strategyTargetElementFilter = null;
            strategySourceElementPreFilter = null;
            strategyTargetElementPreFilter = null;
            strategyBrushName = null;

            // When no sheet data comes back, the method returns null and shows no result window.
            var sheetData = Excel.GetData();
            if (sheetData == null)
                return null;
            // The fixed information block needs at least four rows and four cells in the first
            // row. Only the first row's width is checked; short later rows fail when they are
            // indexed.
            if (sheetData.RowCount < 4 || sheetData[0].Count < 4)
            {
                throw new UserException(string.Format(Language.GetItem("err25"), sheetData.SheetName));
            }

            // The type comes from the fourth cell of the first row. Enum.TryParse in this overload
            // is case-sensitive and also accepts numeric text.
            if (!Enum.TryParse(sheetData[0][3].Value, out StrategyType strategyType))
            {
                throw new UserException(string.Format(
                    Language.GetItem("err26"), sheetData.SheetName));
            }

            // A sheet exported from another strategy type is rejected rather than converted,
            // because its column layout depends on the type.
            if (targetStrategyType != strategyType)
            {
                throw new UserException(string.Format(
                    Language.GetItem("err60"), strategyType, sheetData.SheetName, targetStrategyType));
            }

            // Takes the name from the fourth cell of the second row without checking that row's
            // width.
            name = sheetData[1][3].Value;

            // Check that there's a brush and, if there's one, get its name.
            if (sheetData[0].Count > 4 &&
                Interop.ColorizeBackgroundItems.FirstOrDefault(i => i.DisplayName == sheetData[0][4].Value) is { } strategyBrushItem)
            {
                // A brush display name that matches no known item leaves strategyBrushName null.
                strategyBrushName = strategyBrushItem.BrushName;
            }

            // Start reading rules after the information rows (type, name, description?, data-source?).
            var rulesStartRow = 4;

            // The description row is optional; it is recognised by its empty second and third cells.
            if (TryGetDescription(sheetData, out var desc))
            {
                description = desc;
                // With a description row present, the rule block moves down one row.
                rulesStartRow = 5;
            }

            // Optional data source file row.
            if (TryGetDataSourceFile(sheetData, rulesStartRow - 2, out var file, out var sheet))
            {
                // The data source row is looked for two rows above the current start: row index 3
                // after a description, index 2 without one.
                dataSourceFullFileName = file;
                dataSourceSheetName = sheet;
                // A found data source row always sets the start to 6, whether or not a description
                // was found. With both rows present, the headers sit at index 4 and data starts at
                // index 5.
                rulesStartRow = 6;
            }

            // One result collector gathers every warning for this sheet, so the user sees a single
            // report after parsing finishes.
            var resultService = new ResultService();
            var rules = GetRules(sheetData, strategyType, resultService, rulesStartRow,
                out strategySourceElementFilter,
                out strategyTargetElementFilter,
                out strategySourceElementPreFilter,
                out strategyTargetElementPreFilter);

            // Show parsing warnings (empty categories, invalid AndOr values, etc.).
            resultService.Show(ModPlus.GetRevitWindowHandle());

            // Rules are returned even when warnings were logged. Rows that threw are missing from
            // the list, and filter outputs stay null when the sheet has no filter rows.
            return rules;
        }

        /// <summary>
        /// Импорт стратегий из файла Excel
        /// </summary>
        public List<Strategy> Import()
        {
            // Reads every worksheet. Unlike the single-sheet import, a bad sheet is skipped with a
            // warning instead of throwing, so the other sheets still import.
            var sheetsData = Excel.GetAllData();
            if (sheetsData == null)
                return null;
            var strategies = new List<Strategy>();
            var resultService = new ResultService();

            foreach (var sheetData in sheetsData)
            {
                if (sheetData.RowCount < 4 || sheetData[0].Count < 4)
                {
                    resultService.Add(string.Format(Language.GetItem("err25"), sheetData.SheetName), ResultItemType.Warning);
                    continue;
                }

                if (!Enum.TryParse(sheetData[0][3].Value, out StrategyType strategyType))
                {
                    resultService.Add(string.Format(
                        Language.GetItem("err26"), sheetData.SheetName), ResultItemType.Warning);
                    continue;
                }

                // Each imported strategy gets a fresh Guid. Nothing in the sheet carries an id for
                // the strategy itself.
                var strategy = new Strategy()
                {
                    Id = Guid.NewGuid(),
                    StrategyType = strategyType,
                    Name = sheetData[1][3].Value
                };

                // Check that there's a brush and, if there's one, set it.
                if (sheetData[0].Count > 4
                    && Interop.ColorizeBackgroundItems.FirstOrDefault(i => i.DisplayName == sheetData[0][4].Value) is { } strategyBrushItem)
                {
                    // An unknown brush display name leaves the strategy's existing BrushName
                    // unchanged.
                    strategy.BrushName = strategyBrushItem.BrushName;
                }

                // Start reading rules after the information rows (type, name, description?, data-source?).
                var rulesStartRow = 4;

                // The description row is optional; it is recognised by its empty second and third cells.
                if (TryGetDescription(sheetData, out var desc))
                {
                    strategy.Description = desc;
                    rulesStartRow = 5;
                }

                // Optional data source file row.
                if (TryGetDataSourceFile(sheetData, rulesStartRow - 2, out var file, out var sheet))
                {
                    // An empty path leaves DataSourceFile unset, yet the rule start row still
                    // moves to 6 below, because the row itself was present.
                    if (!string.IsNullOrEmpty(file))
                    {
                        strategy.DataSourceFile = new DataSourceFile
                        {
                            FileName = Path.GetFileName(file),
                            FullFileName = file
                        };
                        strategy.SelectedDataSourceSheet = sheet;
                        // Runs only after FullFileName and SelectedDataSourceSheet have been
                        // assigned just above.
                        strategy.ReadDataSourceSheets(true);
                    }

                    rulesStartRow = 6;
                }

                // The sheet's own type drives column parsing here, since there is no target type
                // to compare against.
                var rules = GetRules(sheetData, strategyType, resultService, rulesStartRow,
                    out var strategySourceElementFilter,
                    out var strategyTargetElementFilter,
                    out var strategySourceElementPreFilter,
                    out var strategyTargetElementPreFilter);
                foreach (var rule in rules)
                    strategy.Rules.Add(rule);
                // A filter that was not read from the sheet stays null, and the strategy keeps
                // whatever filter it already holds.
                if (strategySourceElementFilter != null)
                    strategy.SourceElementFilter = strategySourceElementFilter;
                if (strategyTargetElementFilter != null)
                    strategy.TargetElementFilter = strategyTargetElementFilter;
                if (strategySourceElementPreFilter != null)
                    strategy.SourceElementPreFilter = strategySourceElementPreFilter;
                if (strategyTargetElementPreFilter != null)
                    strategy.TargetElementPreFilter = strategyTargetElementPreFilter;

                // Set the filter properties that the strategy type fixes.
                StrategyBehavior.SetImmutableFilterProperties(strategy);

                // The strategy is added even when some of its rows failed; those failures appear
                // only as warnings.
                strategies.Add(strategy);
            }

            // Show parsing warnings (empty categories, invalid AndOr values, etc.).
            resultService.Show(ModPlus.GetRevitWindowHandle());

            // An empty list means every sheet was skipped. Null is returned only when no sheet
            // data came back at all.
            return strategies;
        }

        /// <summary>
        /// Builds the rows in the order import expects: type and brush, name, description, data
        /// source, headers, pre-filters, filters, then rules with their overflow field rows. The
        /// empty second and third cells in the description and data source rows are what
        /// TryGetDescription and TryGetDataSourceFile check for on import.
        /// </summary>
        private ExcelSheetData GetExcelSheetData(Strategy strategy, string sheetName)
        {
            var sheetData = new ExcelSheetData(sheetName)
            {
                new List<string>
                {
                    // The fifth cell carries the brush display name, which import matches against
                    // the known brush items.
                    Language.GetItem("t34"),
                    string.Empty,
                    string.Empty,
                    strategy.StrategyType.ToString(),
                    belviRex.Models.ColorizeBackgroundItem.GetDisplayName(strategy.BrushName)
                },
                new List<string>
                {
                    Language.GetItem("t35"),
                    string.Empty,
                    string.Empty,
                    strategy.Name
                },
                new List<string>
                {
                    Language.GetCommonItem("description") + ":",
                    string.Empty,
                    string.Empty,
                    strategy.Description
                },
                new List<string>
                {
                    Language.GetItem("t97") + ":",
                    string.Empty,
                    string.Empty,
                    strategy.DataSourceFile?.FullFileName,
                    strategy.SelectedDataSourceSheet
                },
                GetHeaders(strategy).ToList()
            };

            // The pre-filter row is written before the filter row. Import tells them apart by the
            // marker in the first cell, not by position.
            var pres = GetStrategyPreFiltersForExport(strategy).ToList();
            sheetData.Add(pres);

            var columns = GetStrategyFiltersForExport(strategy).ToList();
            sheetData.Add(columns);

            foreach (var rule in strategy.Rules)
            {
                // `columns` is reused so the overflow rows below know the width of this rule's
                // row.
                columns = GetForExport(rule, strategy.StrategyType).ToList();
                sheetData.Add(columns);

                // The first field is written in the rule row, the others in the following rows.

                foreach (var field in rule.Formula.Fields.Skip(1))
                {
                    var fieldColumn = new List<string>();
                    // Pads with Count − 1 empty cells, so each extra field lands in the same last
                    // column as the first field. For example, a 20-cell rule row gives 19 empty
                    // cells and the field at index 19, which import finds as maxIndex.
                    for (var i = 0; i < columns.Count - 1; i++)
                    {
                        fieldColumn.Add(string.Empty);
                    }

                    // Uses the same "<Key>Value" text that TryGetFieldFromValue splits on import.
                    fieldColumn.Add("<" + field.Key + ">" + field.Value);
                    sheetData.Add(fieldColumn);
                }
            }

            return sheetData;
        }

        /// <summary>
        /// Walks the rows from the first data row. Each row either continues the last rule's
        /// fields, becomes a numbered rule, or supplies the strategy filters or pre-filters. An
        /// exception on one row is logged against its row number and parsing goes on with the next
        /// row.
        /// </summary>
        private List<Rule> GetRules(ExcelSheetData sheetData,
            StrategyType strategyType,
            ResultService resultService,
            int startRow,
            out ElementApplyFilter strategySourceElementFilter,
            out ElementApplyFilter strategyTargetElementFilter,
            out ElementApplyFilter strategySourceElementPreFilter,
            out ElementApplyFilter strategyTargetElementPreFilter)

        {
            strategySourceElementFilter = null;
            strategyTargetElementFilter = null;
            strategySourceElementPreFilter = null;
            strategyTargetElementPreFilter = null;
            var rules = new List<Rule>();

            // Excel row of each imported rule, so that formula validation can name it.
            var ruleRowIndexes = new Dictionary<Rule, int>();

            // startRow is the 1-based number of the first data row, so the header row is at
            // 0-based index startRow − 2. For startRow 6, the headers are index 4 and Skip(5)
            // begins with the pre-filter row.
            var headers = sheetData[startRow - 2];
            // Export writes the second header as the literal "Color", without localization. Only
            // that text shifts every later column by one.
            var hasClrCol = headers[1].Value.Equals("Color", StringComparison.OrdinalIgnoreCase);

            // Trailing empty header cells are ignored, so maxIndex is the last titled column,
            // where field values are read.
            var maxIndex = headers.Count - 1;
            while (maxIndex > 0
                   && string.IsNullOrEmpty(headers[maxIndex].Value))
                maxIndex--;

            // Tracks the 1-based Excel row number of the row being read, for the messages in the
            // result log.
            var rowIndex = startRow;
            // The filter setters below fill this list by ref, and each call's invalid entries are
            // reported right after it.
            List<string> invalidItems = null;
            foreach (var row in sheetData.Skip(startRow - 1))
            {
                // Returns empty text for cells past the row's end or with a null value. Direct
                // row[n] indexing instead throws on short rows, and the catch below logs it.
                static string atr(List<ExcelCellData> list, int index) =>
                    index < list.Count ? list[index].Value ?? string.Empty : string.Empty;

                try
                {
                    // A row with empty first two cells continues the fields of the previous rule.
                    if (string.IsNullOrEmpty(row[0].Value)
                        && string.IsNullOrEmpty(row[1].Value))
                    {
                        // Overflow fields are read from the last titled column only.
                        var value = atr(row, maxIndex);

                        // Field overflow
                        if (rules.Any() && !string.IsNullOrEmpty(value))
                        {
                            if (TryGetFieldFromValue(value, out var field))
                            {
                                // The field joins the most recently added numbered rule. Overflow
                                // rows that come before any rule are dropped without a warning.
                                rules.Last().Formula.Fields.Add(field);
                            }
                            else
                            {
                                resultService.Add(string.Format(Language.GetItem("err40"), value),
                                    rowIndex.ToString(), ResultItemType.Warning);
                            }
                        }

                        // Incremented here because continue skips the increment at the bottom of
                        // the loop.
                        rowIndex++;
                        continue;
                    }

                    // The first cell holds the rule id or a filter row marker.
                    var markerCell = row[0].Value;

                    // Filter rows are parsed into a throwaway Rule too, so they share the column
                    // logic; only its filters are kept afterwards.
                    var rule = new Rule();

                    // i counts the optional columns consumed so far. Fixed offsets such as 2 + i
                    // then point at the next expected column.
                    var i = 0;
                    if (hasClrCol)
                    {
                        i++;
                        if (Interop.ColorizeBackgroundItems.FirstOrDefault(ite => ite.DisplayName == row[1].Value)
                            is { } brushItem)
                            rule.BrushName = brushItem.BrushName;

                        // With a color column, the checked flag moves to the third cell. Only the
                        // exact "+" counts as checked.
                        rule.IsChecked = row[2].Value == "+";
                    }
                    else
                    {
                        // Without a color column, the checked flag is in the second cell and
                        // rule.BrushName is left untouched.
                        rule.IsChecked = row[1].Value == "+";
                    }


                    var filterScope = StrategyBehavior.GetSourceElementFilterScope(strategyType);
                    if (StrategyBehavior.HasSourceElement(strategyType))
                    {
                        if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                        {
                            if (!string.IsNullOrEmpty(row[2 + i].Value))
                            {
                                rule.SourceElementFilter.SetCategoriesFromStringRepresentation(
                                    row[2 + i].Value, ref invalidItems);
                                foreach (var cat in invalidItems)
                                {
                                    resultService.Add($"{Language.GetCommonItem("sheet")} \"{sheetData.SheetName}\". {StrategyBehavior.GetSourceHeader(strategyType)}. {Language.GetItem("err27")}: \"{cat}\"", rowIndex.ToString(), ResultItemType.Warning);
                                }
                            }

                            // Advances even when the cell is empty, so later columns keep their
                            // positions.
                            i++;
                        }

                        if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters
                            || filterScope == ElementApplyFilterControlScope.Parameters)
                        {
                            if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                            {
                                // Only the CategoriesAndParameters scope has a source And/Or
                                // column. The Parameters scope goes straight to the parameter
                                // cell.
                                rule.SourceElementFilter.AndOr = ParseAndOr(
                                    row[2 + i].Value, StrategyBehavior.GetSourceHeader(strategyType),
                                    sheetData, rowIndex, resultService);
                                i++;
                            }

                            if (!string.IsNullOrEmpty(row[2 + i].Value))
                            {
                                rule.SourceElementFilter.SetParametersFromStringRepresentation(
                                    row[2 + i].Value, ref invalidItems);
                                foreach (var prm in invalidItems)
                                    resultService.Add($"{Language.GetCommonItem("sheet")} \"{sheetData.SheetName}\". {StrategyBehavior.GetSourceHeader(strategyType)}. {Language.GetItem("err28")}: \"{prm}\"", rowIndex.ToString(), ResultItemType.Warning);
                            }

                            // With a color column and the CategoriesAndParameters scope, i ends at
                            // 4, so the target columns are 6, 7 and 8.
                            i++;
                        }
                    }

                    // Target element

                    if (!string.IsNullOrEmpty(row[2 + i].Value))
                    {
                        rule.TargetElementFilter.SetCategoriesFromStringRepresentation(
                            row[2 + i].Value, ref invalidItems);
                        foreach (var cat in invalidItems)
                            resultService.Add($"{Language.GetCommonItem("sheet")} \"{sheetData.SheetName}\". {StrategyBehavior.GetTargetHeader(strategyType)}. {Language.GetItem("err27")}: \"{cat}\"", rowIndex.ToString(), ResultItemType.Warning);
                    }

                    // The target And/Or column is always present. An empty cell gives And, and an
                    // unrecognized value gives And plus a note.
                    rule.TargetElementFilter.AndOr = ParseAndOr(
                        row[3 + i].Value, StrategyBehavior.GetTargetHeader(strategyType),
                        sheetData, rowIndex, resultService);

                    if (!string.IsNullOrEmpty(row[4 + i].Value))
                    {
                        rule.TargetElementFilter.SetParametersFromStringRepresentation(
                            row[4 + i].Value, ref invalidItems);
                        foreach (var prm in invalidItems)
                            resultService.Add($"{Language.GetCommonItem("sheet")} \"{sheetData.SheetName}\". {StrategyBehavior.GetTargetHeader(strategyType)}. {Language.GetItem("err28")}: \"{prm}\"", rowIndex.ToString(), ResultItemType.Warning);
                    }

                    // Rule rows carry a numeric id; any other row holds the strategy filters or pre-filters.
                    if (int.TryParse(markerCell, out var id))
                    {
                        // In the example layout, i = 4 puts the formula at column 9, tolerance at
                        // 10, case sensitivity at 11 and write-empty at 12.
                        rule.Formula.Value = row[5 + i].Value;
                        // Commas become dots before the invariant parse, so "0,5" written by a
                        // comma-decimal culture reads as 0.5. Empty or non-numeric text throws,
                        // and the catch below drops the whole row with a warning.
                        rule.Formula.NumericMatchTolerance = double.Parse(
                            row[6 + i].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
                        rule.Formula.CaseSensitive = row[7 + i].Value == "+";
                        rule.Formula.WriteEmpty = row[8 + i].Value == "+";

                        var j = 5 + i;
                        // Read through atr, so sheets without this column still import with the
                        // flag left false.
                        if (atr(row, j + 4) == "+")
                            rule.Formula.Diassociate = true;

                        // Grouping columns are read only when the sheet holds all of them.
                        var groupingStart = j + 5;
                        // Grouping starts at j + 5, column 14 in the example. With 20 titled
                        // columns, maxIndex 19 − 14 = 5 meets the five GroupKey cells. Key-join
                        // strategies have 21 columns, and 20 − 14 = 6 meets six. A narrower sheet
                        // skips grouping and keeps the rule's defaults.
                        if (maxIndex - groupingStart >= GetGroupingColumnsCount(strategyType))
                        {
                            SetGroupingFromImport(rule, strategyType, c => atr(row, c), groupingStart);
                        }

                        // Reads a field only when the last titled column lies past the write-empty
                        // column (j + 3).
                        if (maxIndex > j + 3)
                        {
                            var value = atr(row, maxIndex);

                            // Field
                            if (!string.IsNullOrEmpty(value))
                            {
                                if (TryGetFieldFromValue(value, out var field))
                                {
                                    rule.Formula.Fields.Add(field);
                                }
                                else
                                {
                                    resultService.Add(string.Format(Language.GetItem("err40"), value),
                                        rowIndex.ToString(), ResultItemType.Warning);
                                }
                            }
                        }

                        // Formulas are validated once all rules have been imported so the
                        // result log can show the originating Excel row.

                        rule.Id = id;
                        rules.Add(rule);
                        // Stores the rule's Excel row so ValidateFormulas can name it in its
                        // warnings.
                        ruleRowIndexes[rule] = rowIndex;
                    }
                    else if (string.Equals(markerCell, StrategyPreFiltersRowMarker, StringComparison.OrdinalIgnoreCase))
                    {
                        // If the sheet has more than one pre-filter row, the last one wins.
                        strategySourceElementPreFilter = rule.SourceElementFilter;
                        strategyTargetElementPreFilter = rule.TargetElementFilter;
                    }
                    else
                    {
                        // Any non-numeric marker other than the pre-filter one lands here, so a
                        // renamed or mistyped marker still sets the strategy filters.
                        strategySourceElementFilter = rule.SourceElementFilter;
                        strategyTargetElementFilter = rule.TargetElementFilter;
                    }
                }
                catch (Exception exception)
                {
                    // The row's rule is not added. Only the exception message and the row number
                    // reach the log.
                    resultService.Add($"{Language.GetCommonItem("sheet")} \"{sheetData.SheetName}\". {Language.GetItem("err30")} \"{exception.Message}\"", rowIndex.ToString(), ResultItemType.Warning);
                }

                rowIndex++;
            }

            // Validation runs after the loop so that formulas see the complete rule list and every
            // warning carries its row.
            ValidateFormulas(rules, ruleRowIndexes, strategyType, sheetData, resultService);

            return rules;
        }

        /// <summary>
        /// Checks each rule's expressions, running Validate only on those not already flagged, and
        /// logs at most one warning per rule under that rule's recorded Excel row.
        /// </summary>
        private static void ValidateFormulas(
            List<Rule> rules,
            Dictionary<Rule, int> ruleRowIndexes,
            StrategyType strategyType,
            ExcelSheetData sheetData,
            ResultService resultService)
        {
            // The flag comes from whether the strategy type has a source element and is passed as
            // is to GetExpressions.
            var supportsTargetOnly = StrategyBehavior.HasSourceElement(strategyType);

            // Report the first broken expression of each rule.
            foreach (var rule in rules)
            {
                foreach (var expression in rule.Formula.GetExpressions(supportsTargetOnly))
                {
                    // An expression already marked invalid is not validated again; either way, the
                    // check below decides.
                    if (expression.IsValid)
                        expression.Validate();

                    if (expression.IsValid)
                        continue;

                    resultService.Add(
                        Language.GetCommonItem("sheet") + " \"" + sheetData.SheetName + "\". " +
                        Language.GetItem("err29") + ": \"" + expression.InvalidMessage + "\"",
                        ruleRowIndexes[rule].ToString(),
                        ResultItemType.Warning);

                    // Stops after the first broken expression, so one rule never produces more
                    // than one warning.
                    break;
                }
            }
        }

        // Yields the per-rule cells in column order: id, color, checked flag, filters, formula.
        private IEnumerable<string> GetForExport(Rule rule, StrategyType strategyType)
        {
            // The order here must match GetHeaders and the offsets read in GetRules.
            yield return rule.Id.ToString();
            // The color cell is always written, which is why exported sheets always have the
            // "Color" header that import looks for.
            yield return ColorizeBackgroundItem.GetDisplayName(rule.BrushName);
            yield return rule.IsChecked ? "+" : string.Empty;

            if (StrategyBehavior.HasSourceElement(strategyType))
            {
                var filterScope = StrategyBehavior.GetSourceElementFilterScope(strategyType);
                if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                    yield return rule.SourceElementFilter.CategoriesString;

                if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters
                    || filterScope == ElementApplyFilterControlScope.Parameters)
                {
                    if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                        yield return rule.SourceElementFilter.AndOr.GetDisplayString();

                    yield return rule.SourceElementFilter.EqualityParametersString;
                }
            }

            // Target element

            yield return rule.TargetElementFilter.CategoriesString;
            yield return rule.TargetElementFilter.AndOr.GetDisplayString();
            yield return rule.TargetElementFilter.EqualityParametersString;

            yield return rule.Formula.Value;
            // Written in the current culture, for example "0,5" on comma-decimal systems; import
            // turns commas back into dots.
            yield return rule.Formula.NumericMatchTolerance
                .ToString(CultureInfo.CurrentCulture);
            yield return rule.Formula.CaseSensitive ? "+" : string.Empty;
            yield return rule.Formula.WriteEmpty ? "+" : string.Empty;
            yield return rule.Formula.Diassociate ? "+" : string.Empty;

            // Adds five or six grouping cells, the count GetGroupingColumnsCount reports for this
            // type.
            foreach (var groupingValue in GetGroupingForExport(rule, strategyType))
                yield return groupingValue;

            // Only the first field goes in the rule row; GetExcelSheetData writes the rest on the
            // following rows in the same last column.
            if (rule.Formula.Fields.Any())
            {
                var first = rule.Formula.Fields.First();
                yield return "<" + first.Key + ">" + first.Value;
            }
        }

        // How many cells the grouping part of a rule occupies: the GroupKey cells or,
        // for strategies with key join, the MatchKey cells.
        private static int GetGroupingColumnsCount(StrategyType strategyType) =>
            StrategyBehavior.SupportsKeyJoin(strategyType) ? 6 : 5;

        /// <summary>
        /// Writes either the MatchKey cells (source, target, ignore case, sort, descending, sort
        /// value) or the GroupKey cells (value, ignore case, sort, descending, sort value). Flags
        /// are "+" or empty, the form SetGroupingFromImport reads back.
        /// </summary>
        private static IEnumerable<string> GetGroupingForExport(Rule rule, StrategyType strategyType)
        {
            if (StrategyBehavior.SupportsKeyJoin(strategyType))
            {
                var key = rule.MatchKey;
                yield return key.Source.Value;
                yield return key.Target.Value;
                yield return key.IgnoreCase ? "+" : string.Empty;
                yield return key.Sort ? "+" : string.Empty;
                yield return key.SortDescending ? "+" : string.Empty;
                yield return key.SortValue;
            }
            else
            {
                var key = rule.TargetGroupKey;
                yield return key.Value;
                yield return key.IgnoreCase ? "+" : string.Empty;
                yield return key.Sort ? "+" : string.Empty;
                yield return key.SortDescending ? "+" : string.Empty;
                yield return key.SortValue;
            }
        }

        /// <summary>
        /// Gives one header per grouping cell, with the same count and order as
        /// GetGroupingForExport, so column positions line up with the rule rows.
        /// </summary>
        private static IEnumerable<string> GetGroupingHeaders(Strategy strategy)
        {
            if (StrategyBehavior.SupportsKeyJoin(strategy.StrategyType))
            {
                var header = strategy.Definition.MatchKeyHeader;
                yield return header + ": " + Language.GetItem("t175");
                yield return header + ": " + Language.GetItem("t176");
                yield return header + ": " + Language.GetItem("t168");
                yield return header + ": " + Language.GetItem("t169");
                yield return header + ": " + Language.GetItem("t170");
                yield return header + ": " + Language.GetItem("t178");
            }
            else
            {
                var header = strategy.Definition.TargetGroupKeyHeader;
                yield return header;
                yield return header + ": " + Language.GetItem("t168");
                yield return header + ": " + Language.GetItem("t169");
                yield return header + ": " + Language.GetItem("t170");
                yield return header + ": " + Language.GetItem("t178");
            }
        }

        /// <summary>
        /// Builds a new key from consecutive cells starting at startColumn, in the order
        /// GetGroupingForExport writes them. The cell accessor gives empty text for missing cells,
        /// so short rows produce empty values and false flags.
        /// </summary>
        private static void SetGroupingFromImport(Rule rule, StrategyType strategyType,
            Func<int, string> cell, int startColumn)
        {
            if (StrategyBehavior.SupportsKeyJoin(strategyType))
            {
                // Columns: source value, target value, ignore case, sort flag,
                // sort descending, sort value.
                var key = new MatchKey();

                key.Source.Value = cell.Invoke(startColumn);
                key.Target.Value = cell.Invoke(startColumn + 1);
                key.IgnoreCase = cell.Invoke(startColumn + 2) == "+";
                key.Sort = cell.Invoke(startColumn + 3) == "+";
                key.SortDescending = cell.Invoke(startColumn + 4) == "+";
                key.SortValue = cell.Invoke(startColumn + 5);

                // The key is replaced as a whole, so properties this method doesn't set go back to
                // a new MatchKey's defaults.
                rule.MatchKey = key;
            }
            else
            {
                // Only the exact "+" turns a flag on; any other text, including "-", leaves it
                // false.
                rule.TargetGroupKey = new GroupKey
                {
                    Value = cell.Invoke(startColumn),
                    IgnoreCase = cell.Invoke(startColumn + 1) == "+",
                    Sort = cell.Invoke(startColumn + 2) == "+",
                    SortDescending = cell.Invoke(startColumn + 3) == "+",
                    SortValue = cell.Invoke(startColumn + 4)
                };
            }
        }

        /// <summary>
        /// Writes the strategy filters under the filters marker.
        /// </summary>
        private IEnumerable<string> GetStrategyFiltersForExport(Strategy strategy)
            => GetFiltersRowForExport(strategy.StrategyType, StrategyFiltersRowMarker,
                Language.GetItem("t148"), strategy.SourceElementFilter, strategy.TargetElementFilter);

        /// <summary>
        /// Writes the pre-filters under the pre-filter marker.
        /// </summary>
        private IEnumerable<string> GetStrategyPreFiltersForExport(Strategy strategy)
            => GetFiltersRowForExport(strategy.StrategyType, StrategyPreFiltersRowMarker,
                Language.GetItem("t149"), strategy.SourceElementPreFilter, strategy.TargetElementPreFilter);

        // Columns are emitted in the same shape GetForExport uses for rule rows, so a
        // single round-trip code path handles both. The marker lives in col A; the
        // filter title goes in col B.
        private IEnumerable<string> GetFiltersRowForExport(
            StrategyType strategyType,
            string marker,
            string title,
            ElementApplyFilter sourceFilter,
            ElementApplyFilter targetFilter)
        {
            // On import the title sits in the color column and matches no brush, and the empty
            // third cell reads as not checked.
            yield return marker;
            yield return title;
            // Keeps the checked-flag column so the filter cells start where a rule's filter cells
            // do.
            yield return string.Empty;

            if (StrategyBehavior.HasSourceElement(strategyType))
            {
                var filterScope = StrategyBehavior.GetSourceElementFilterScope(strategyType);
                if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                    yield return sourceFilter.CategoriesString;

                if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters
                    || filterScope == ElementApplyFilterControlScope.Parameters)
                {
                    if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                        yield return sourceFilter.AndOr.GetDisplayString();

                    yield return sourceFilter.EqualityParametersString;
                }
            }

            yield return targetFilter.CategoriesString;
            yield return targetFilter.AndOr.GetDisplayString();
            yield return targetFilter.EqualityParametersString;
        }

        /// <summary>
        /// Writes the header row. Its width decides maxIndex on import, so the last header must
        /// stay the field column.
        /// </summary>
        private IEnumerable<string> GetHeaders(Strategy strategy)
        {
            yield return Language.GetItem("rh1");
            // Kept as literal text, not localized, because GetRules detects the color column by
            // comparing against "Color".
            yield return "Color";
            yield return Language.GetItem("rh2");

            if (StrategyBehavior.HasSourceElement(strategy.StrategyType))
            {
                var filterScope = StrategyBehavior.GetSourceElementFilterScope(strategy.StrategyType);
                if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                {
                    yield return StrategyBehavior.GetSourceHeader(strategy.StrategyType) + ": " +
                                 Language.GetCommonItem("categories");
                }

                if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters
                    || filterScope == ElementApplyFilterControlScope.Parameters)
                {
                    if (filterScope == ElementApplyFilterControlScope.CategoriesAndParameters)
                    {
                        yield return StrategyBehavior.GetSourceHeader(strategy.StrategyType) + ": " +
                                     Language.GetCommonItem("and") + "/" +
                                     Language.GetCommonItem("or");
                    }

                    yield return StrategyBehavior.GetSourceHeader(strategy.StrategyType) + ": " +
                                 Language.GetCommonItem("parameters");
                }
            }

            yield return StrategyBehavior.GetTargetHeader(strategy.StrategyType) + ": " +
                         Language.GetCommonItem("categories");
            yield return StrategyBehavior.GetTargetHeader(strategy.StrategyType) + ": " +
                         Language.GetCommonItem("and") + "/" +
                         Language.GetCommonItem("or");
            yield return StrategyBehavior.GetTargetHeader(strategy.StrategyType) + ": " +
                         Language.GetCommonItem("parameters");

            yield return Language.GetItem("rh3");
            yield return Language.GetItem("rh3") + ": " + Language.GetCommonItem("tolerance");
            yield return Language.GetItem("rh3") + ": " + Language.GetItem("t32");
            yield return Language.GetItem("rh3") + ": " + Language.GetItem("t33");
            yield return Language.GetItem("rh3") + ": " + Language.GetItem("t63");
            foreach (var header in GetGroupingHeaders(strategy))
                yield return header;
            // The field column is last; import reads overflow fields from the last titled header.
            yield return Language.GetItem("rh3") + ": " + Language.GetItem("t48");
        }

        /// <summary>
        /// Opens a save dialog that suggests name + ".xlsx". ShowDialog returns a nullable bool, so
        /// both false and null return null.
        /// </summary>
        public static string GetFileName(string name)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel|*.xlsx",
                FileName = name + ".xlsx",
                AddExtension = true
            };
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            return dialog.FileName;
        }

        /// <summary>
        /// Splits "&lt;Key&gt;Value" at the first '&gt;'. "&lt;Width&gt;120" gives '&gt;' at index
        /// 6, Key "Width" and Value "120". Text that doesn't start with '&lt;' or has no '&gt;' is
        /// rejected with a null field.
        /// </summary>
        private bool TryGetFieldFromValue(string value, out Field field)
        {
            // Format "<Key>Value"
            if (value.StartsWith("<") && value.Contains(">")
                                      && value.IndexOf(">", StringComparison.OrdinalIgnoreCase) is var ind
                                      && value.Length > ind)
            {
                // Extra '>' characters stay in Value: "<a>b>c" gives Key "a" and Value "b>c".
                // "<>x" gives an empty Key.
                field = new Field()
                {
                    Key = value.Substring(1, ind - 1),
                    Value = value.Substring(ind + 1)
                };
                return true;
            }

            field = null;
            return false;
        }

        // Optional description row of the information block: recognised by its empty second
        // and third cells; the description itself sits in the fourth cell.
        private bool TryGetDescription(ExcelSheetData sheetData, out string description)
        {
            // Always checks row index 2, whatever the data source row holds. The check indexes
            // cells 1 to 3 directly and throws on a shorter row.
            if (string.IsNullOrEmpty(sheetData[2][1].Value) && string.IsNullOrEmpty(sheetData[2][2].Value))
            {
                description = sheetData[2][3].Value;
                return true;
            }

            description = null;
            return false;
        }

        /// <summary>
        /// Maps an And/Or cell to the enum, accepting the localized words and the English ones,
        /// ignoring case. Unknown text is logged as Information, not Warning, and treated as And.
        /// </summary>
        private static RenbeRia.Enums.AndOr ParseAndOr(
            string value,
            string filterHeader,
            ExcelSheetData sheetData,
            int rowIndex,
            ResultService resultService)
        {
            // Trim before matching so a cell value with stray whitespace ("And " /
            // " OR") doesn't fall through to the default.
            var trimmed = value?.Trim();

            // An empty or whitespace cell means And without any log entry.
            if (string.IsNullOrEmpty(trimmed))
                return RenbeRia.Enums.AndOr.And;

            // Accept the localized display strings and the English forms.
            var andLocalized = Language.GetCommonItem("and");
            var orLocalized = Language.GetCommonItem("or");

            // Or is checked before And, so if the localized "or" text ever equaled a form of
            // "and", the result would be Or.
            if (IsOneOf(trimmed, orLocalized, "Or"))
                return RenbeRia.Enums.AndOr.Or;

            if (IsOneOf(trimmed, andLocalized, "And"))
                return RenbeRia.Enums.AndOr.And;

            // Unknown value is reported in the import result and treated as And.
            resultService.Add(
                $"{Language.GetCommonItem("sheet")} \"{sheetData.SheetName}\". {filterHeader}: {andLocalized}/{orLocalized}. {string.Format(Language.GetItem("err132"), trimmed, andLocalized, orLocalized)}",
                rowIndex.ToString(),
                ResultItemType.Information);

            // "x" gives And and one Information entry naming the text and the accepted words.
            return RenbeRia.Enums.AndOr.And;
        }

        /// <summary>
        /// Matches exact text, ignoring case only; whitespace must already be trimmed.
        /// </summary>
        private static bool IsOneOf(string value, params string[] variants) =>
            variants.Any(v => string.Equals(value, v, StringComparison.OrdinalIgnoreCase));
        
        // Optional data source row: recognised by its label in the first cell or by empty
        // second and third cells. The full path and the sheet name sit in the fourth and fifth cells.
        private bool TryGetDataSourceFile(
            ExcelSheetData sheetData,
            int rowIndex,
            out string fullFileName,
            out string sheetName)
        {
            // The label test uses Contains, so a first cell that only includes the localized t97
            // text also matches. Empty second and third cells match as well, and cells 3 and 4 are
            // then read directly, so a row shorter than five cells throws.
            if (sheetData[rowIndex][0].Value.Contains(Language.GetItem("t97"))
                || (string.IsNullOrEmpty(sheetData[rowIndex][1].Value) && string.IsNullOrEmpty(sheetData[rowIndex][2].Value)))
            {
                // On a match the path and sheet may be null or empty; callers decide whether to
                // use them.
                fullFileName = sheetData[rowIndex][3].Value;
                sheetName = sheetData[rowIndex][4].Value;
                return true;
            }

            fullFileName = null;
            sheetName = null;
            return false;
        }

        /// <summary>
        /// Returns a unique sheet name for the given preferred name, appending "(N)" suffix
        /// in case of conflict. Excel sheet names cannot contain any of: : \ / ? * [ ]
        /// and are limited to 31 characters.
        /// </summary>
        public static string MakeUniqueSheetName(string desiredName, IEnumerable<string> existingNames)
        {
            // A null list counts as no existing names.
            existingNames ??= Array.Empty<string>();
            // Uses a case-insensitive set, so "Data" and "DATA" count as the same name.
            var existing = new HashSet<string>(existingNames ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);

            // Sanitizing first means a name made only of forbidden characters ends up blank and
            // becomes "Sheet".
            var safe = Sanitize(desiredName);
            if (string.IsNullOrWhiteSpace(safe))
                safe = "Sheet";

            // Excel hard cap.
            const int maxLen = 31;
            // Tries the name without a suffix first, shortened to 31 characters when needed.
            var baseName = FitWithSuffix(safe, string.Empty, maxLen);
            if (!existing.Contains(baseName))
                return baseName;

            // Numbering starts at 2, giving "Report", "Report (2)", "Report (3)". Each suffix is
            // different and the set is finite, so the loop ends.
            for (var i = 2; ; i++)
            {
                var suffix = " (" + i + ")";
                var candidate = FitWithSuffix(safe, suffix, maxLen);
                if (!existing.Contains(candidate))
                    return candidate;
            }
        }

        /// <summary>
        /// Fits base + suffix into maxLen, cutting the base and adding "..." before the suffix when
        /// it is too long.
        /// </summary>
        private static string FitWithSuffix(string baseName, string suffix, int maxLen)
        {
            if (baseName.Length + suffix.Length <= maxLen)
                return baseName + suffix;

            // available is the room left for the base once the suffix is kept whole.
            var available = maxLen - suffix.Length;
            // With fewer than three characters of room there is no space for "...", so the base is
            // cut hard, or dropped when no room is left.
            if (available < 3)
                return (available > 0 ? baseName.Substring(0, available) : string.Empty) + suffix;

            // A 40-character base with " (2)" gives available 27, which keeps 24 characters plus
            // "..." plus the suffix, 31 in all. TrimEnd can leave it shorter.
            var trimmedBase = baseName.Substring(0, available - 3);
            return trimmedBase.TrimEnd() + "..." + suffix;
        }

        /// <summary>
        /// Turns an arbitrary name into sheet-name text: forbidden characters become spaces,
        /// control characters are removed, and whitespace runs collapse. For example, "a/b\tc"
        /// becomes "a bc".
        /// </summary>
        private static string Sanitize(string name)
        {
            if (name == null)
                return string.Empty;

            // Replace the characters Excel refuses.
            var replaced = Regex.Replace(name, "[:\\\\/\\?\\*\\[\\]]", " ");
            // Remove non-printable control characters (tab, newline, etc.).
            replaced = new string(replaced.Where(ch => !char.IsControl(ch)).ToArray());
            // Collapse multiple spaces (safe now that \n\r\t are gone).
            replaced = Regex.Replace(replaced, @"\s+", " ").Trim();
            // The result may be empty; MakeUniqueSheetName replaces blank results with "Sheet".
            return replaced;
        }
    }
}
