/*
 * Passes a list of rooms, with the rules in a ConfigurationItem, to TransferDataByRules once for
 * each of four groups of building element types, all inside one Revit transaction. It also turns
 * lists of parameter values into compact display text. TransferData keys the rooms by Id and runs
 * the groups in a fixed order, and one ResultService collects their messages and shows them once
 * at the end. The value helpers split strings into dot-separated integer paths and plain text, and
 * sort the paths segment by segment. They then collapse runs of consecutive paths into ranges.
 */
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Services;
using renreRa.Enums;
using renreRa.Models;
using renreRa.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Document = Autodesk.Revit.DB.Document;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace renreRa.Services
{
    /// <summary>Transfer data to elements from rooms</summary>
    public partial class DataTransferService
    {
        /// <summary>Transfer torrinex data to elements</summary>
        /// <param name="configuration"></param>
        /// <param name="rooms"></param>
        public void TransferData(ConfigurationItem configuration, List<Room> rooms)
        {
            // A null configuration or room list ends the call silently, with no message and no
            // transaction.
            if (configuration == null || rooms == null) return;

            var resultService = new ResultService();

            var document = ModPlus.UiApplication.ActiveUIDocument.Document;

            // Keyed by element Id, so the list must hold distinct rooms: ToDictionary throws on a
            // repeated key.
            var roomsDictionary = rooms
                .ToDictionary(r => r.Id, r => r);
            // An empty list reports the localized error and returns before a transaction is
            // opened, so the document is not changed.
            if (roomsDictionary.Count == 0)
            {
                resultService.Add(Language.GetItem("msg1"), ModPlusAPI.Enums.ResultItemType.Error);
                resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
                return;
            }

            // All four groups share one transaction, so their changes are committed together after
            // the last group runs.
            using (var transaction = new Transaction(document, "Transfer finishing data"))
            {
                transaction.Start();

                // Each call gets its group's visibility flag, a localized caption, its copy rules
                // and the element types it covers; floors include the automatic, above-walls,
                // under-walls and manual types.
                TransferDataByRules(
                    configuration.FloorDataTransferGroupBoxVisible, 
                    Language.GetItem("t2"), 
                    configuration.FloorDataTransferParameterCopyRules, 
                    roomsDictionary, 
                    new[] { BuildingElementType.Floor, BuildingElementType.FloorAboveWalls, BuildingElementType.FloorUnderWalls, BuildingElementType.FloorManual }, 
                    document, 
                    resultService);

                TransferDataByRules(
                    configuration.WallDataTransferGroupBoxVisible, 
                    Language.GetItem("t10"), 
                    configuration.WallDataTransferParameterCopyRules, 
                    roomsDictionary, 
                    new[] { BuildingElementType.Wall, BuildingElementType.WallManual }, 
                    document,
                    resultService);

                TransferDataByRules(
                    configuration.BaseboardDataTransferGroupBoxVisible, 
                    Language.GetItem("t54"), 
                    configuration.BaseboardDataTransferParameterCopyRules, 
                    roomsDictionary, 
                    new[] { BuildingElementType.Baseboard, BuildingElementType.BaseboardManual }, 
                    document,
                    resultService);

                TransferDataByRules(configuration.CeilingDataTransferGroupBoxVisible, 
                    Language.GetItem("t9"), 
                    configuration.CeilingDataTransferParameterCopyRules, 
                    roomsDictionary, 
                    new[] { BuildingElementType.Ceiling, BuildingElementType.CeilingManual }, 
                    document,
                    resultService);

                transaction.Commit();
            }

            // Messages gathered by every group are shown only after the transaction is closed,
            // joined with a semicolon.
            resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
        }
        
        /// <summary>
        /// Numeric paths come first, in path order, with runs of three or more consecutive values
        /// written as a range, followed by text values in culture order. For example, 1, 2, 3, 5
        /// and A give "1-3, 5, A", while 1 and 2 alone give "1, 2".
        /// </summary>
        private static string GenerateRangeValue(IEnumerable<string> values)
        {
            if (values == null)
            {
                return string.Empty;
            }

            var (numericValues, stringValues) = SplitAndSortValues(values);

            // Null input, or input holding only blank entries, yields an empty string.
            if (numericValues.Count == 0 && stringValues.Count == 0)
            {
                return string.Empty;
            }

            var resultParts = new List<string>();

            if (numericValues.Count > 0)
            {
                var rangeStart = numericValues[0];
                var rangeEnd = numericValues[0];

                // Walks the sorted paths, extending the current run while each value follows the
                // previous one. Because 2.1 sorts between 2 and 3, the list 1, 2, 2.1, 3 has no
                // run longer than two and is written in full.
                for (var i = 1; i < numericValues.Count; i++)
                {
                    var currentValue = numericValues[i];
                    if (AreSequentialValues(rangeEnd, currentValue))
                    {
                        rangeEnd = currentValue;
                        continue;
                    }

                    AddRangeOrSingleValues(resultParts, rangeStart, rangeEnd);
                    rangeStart = currentValue;
                    rangeEnd = currentValue;
                }

                // Flushes the last open run, which the loop does not write.
                AddRangeOrSingleValues(resultParts, rangeStart, rangeEnd);
            }

            resultParts.AddRange(stringValues);
            return string.Join(", ", resultParts);
        }

        /// <summary>
        /// Writes one run either as "start-end" or as separate values. A run from 4.1 to 4.3 spans
        /// three last-segment values and becomes "4.1-4.3"; a run from 4.1 to 4.2 spans two and
        /// becomes "4.1, 4.2".
        /// </summary>
        private static void AddRangeOrSingleValues(List<string> resultParts, string rangeStart, string rangeEnd)
        {
            var startSegments = ParseNumericSegments(rangeStart);
            var endSegments = ParseNumericSegments(rangeEnd);
            var lastSegmentRange = endSegments[endSegments.Length - 1] - startSegments[startSegments.Length - 1] + 1;

            if (lastSegmentRange >= 3 && HasSamePrefix(startSegments, endSegments))
            {
                // A range keeps the original strings of its ends, while separate values are
                // rebuilt from their integers, so a padded entry such as 07 is written as 7 when
                // listed singly.
                resultParts.Add($"{rangeStart}-{rangeEnd}");
                return;
            }

            for (var value = startSegments[startSegments.Length - 1]; value <= endSegments[endSegments.Length - 1]; value++)
            {
                resultParts.Add(BuildValueWithLastSegment(startSegments, value));
            }
        }

        /// <summary>
        /// Returns numeric paths in path order followed by text values in culture order, without
        /// collapsing runs into ranges.
        /// </summary>
        private static IEnumerable<string> GetSortedValues(IEnumerable<string> values)
        {
            var (numericValues, stringValues) = SplitAndSortValues(values);

            var result = numericValues.ToList();
            result.AddRange(stringValues);
            return result;
        }

        private static (List<string> NumericValues, List<string> StringValues) SplitAndSortValues(IEnumerable<string> values)
        {
            if (values == null)
            {
                return (new List<string>(), new List<string>());
            }

            // Blank entries are dropped and the rest are trimmed before Distinct, so " 5" and "5"
            // count once. Distinct compares ordinally, so "1" and "01" both stay.
            var notEmptyValues = values
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Select(v => v.Trim())
                .Distinct()
                .ToList();

            var numericValues = new List<string>();
            // The SortedSet orders text values by the current culture and also drops entries that
            // this comparer treats as equal.
            var stringValues = new SortedSet<string>(StringComparer.CurrentCulture);

            foreach (var value in notEmptyValues)
            {
                // A value counts as numeric only when every dot-separated part parses as an
                // integer, so "1.2a" and "1." stay text.
                if (TryParseNumericSegments(value, out _))
                {
                    numericValues.Add(value);
                    continue;
                }

                stringValues.Add(value);
            }

            // Sorted by integer segments rather than by characters, so 1.2 comes before 1.10.
            numericValues.Sort(CompareNumericPathValues);
            return (numericValues.ToList(), stringValues.ToList());
        }

        /// <summary>
        /// True only when both paths have the same number of segments, share every segment but the
        /// last, and the last grows by exactly one. So 3.9 to 3.10 is sequential, but 3.9 to 4.1 is
        /// not.
        /// </summary>
        private static bool AreSequentialValues(string previousValue, string currentValue)
        {
            var previousSegments = ParseNumericSegments(previousValue);
            var currentSegments = ParseNumericSegments(currentValue);

            return HasSamePrefix(previousSegments, currentSegments) &&
                   currentSegments[currentSegments.Length - 1] == previousSegments[previousSegments.Length - 1] + 1;
        }

        /// <summary>
        /// Compares segment by segment as integers. When one path is a prefix of the other, the
        /// shorter sorts first, so 1 precedes 1.1 and 1.1 precedes 2.
        /// </summary>
        private static int CompareNumericPathValues(string left, string right)
        {
            var leftSegments = ParseNumericSegments(left);
            var rightSegments = ParseNumericSegments(right);
            var sharedLength = Math.Min(leftSegments.Length, rightSegments.Length);

            for (var i = 0; i < sharedLength; i++)
            {
                var compareResult = leftSegments[i].CompareTo(rightSegments[i]);
                if (compareResult != 0)
                {
                    return compareResult;
                }
            }

            return leftSegments.Length.CompareTo(rightSegments.Length);
        }

        /// <summary>
        /// The last segment is not compared: 2.5 and 2.9 match, 2.5 and 3.5 do not, and paths of
        /// different lengths never match.
        /// </summary>
        private static bool HasSamePrefix(int[] leftSegments, int[] rightSegments)
        {
            if (leftSegments.Length != rightSegments.Length)
            {
                return false;
            }

            for (var i = 0; i < leftSegments.Length - 1; i++)
            {
                if (leftSegments[i] != rightSegments[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Throws FormatException for text; the callers here pass only values already accepted by
        /// TryParseNumericSegments.
        /// </summary>
        private static int[] ParseNumericSegments(string value)
        {
            if (!TryParseNumericSegments(value, out var segments))
                throw new FormatException($"Value '{value}' is not a numeric path.");

            return segments;
        }

        private static bool TryParseNumericSegments(string value, out int[] segments)
        {
            segments = null;

            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var splitValues = value.Split('.');
            if (splitValues.Length == 0)
            {
                return false;
            }

            var parsedSegments = new int[splitValues.Length];
            for (var i = 0; i < splitValues.Length; i++)
            {
                // Each part is tried with the current culture and then with the invariant one.
                // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 3"
                // and "-1" parse.
                if (!int.TryParse(splitValues[i], NumberStyles.Integer, CultureInfo.CurrentCulture, out var segment) &&
                    !int.TryParse(splitValues[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out segment))
                {
                    return false;
                }

                parsedSegments[i] = segment;
            }

            segments = parsedSegments;
            return true;
        }

        private static string BuildValueWithLastSegment(int[] segments, int lastSegment)
        {
            // Clones the array so the caller's segments stay unchanged, which lets
            // AddRangeOrSingleValues reuse the start segments for every value it lists.
            var updatedSegments = (int[])segments.Clone();
            updatedSegments[updatedSegments.Length - 1] = lastSegment;
            return string.Join(".", updatedSegments.Select(segment => segment.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Chooses the text by storage type: strings as stored, integers through ToString, and
        /// doubles as the formatted value string or, if that is null, the raw double in invariant
        /// culture. Any other storage type gives null.
        /// </summary>
        private static string GetParameterValueAsString(Parameter parameter)
        {
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return parameter.AsString();
                case StorageType.Integer:
                    return parameter.AsInteger().ToString();
                case StorageType.Double:
                    return parameter.AsValueString() ?? parameter.AsDouble().ToString(CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }
    }
}
