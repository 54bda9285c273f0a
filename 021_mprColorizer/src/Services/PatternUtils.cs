/*
 * Loads a document's drafting fill patterns and line patterns into sorted wrapper lists, each
 * headed by an empty placeholder, and caches them per document hash for the life of the instance.
 * FillIntoConfigurations uses those lists to turn the pattern names stored in loaded
 * configurations into wrapper objects, for both standard conditions and each parameter colour of
 * by-parameter-value conditions. When a stored name matches nothing, fills fall back to the first
 * real pattern after the placeholder and lines to a fresh empty wrapper. The same call also limits
 * by-parameter filters to one ungrouped equality parameter and takes a one-time snapshot of each
 * parameter colour's original colours.
 */
namespace mprColorizer.Services;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Models;
using ModPlusAPI.IO;
using System.Linq;

public class PatternUtils
{
    /// <summary>
    /// Keyed by Document.GetHashCode(); the cached list itself is returned to callers, so changes
    /// to it are seen by later calls.
    /// </summary>
    private readonly Dictionary<int, IList<FillPatternElementWrapper>> _storageFillPatternElements =
        new Dictionary<int, IList<FillPatternElementWrapper>>();

    private readonly Dictionary<int, IList<LinePatternElementWrapper>> _storageLinePatternElements =
        new Dictionary<int, IList<LinePatternElementWrapper>>();

    public void FillIntoConfigurations(Document doc, IEnumerable<Configuration> configurations)
    {
        var fillPatterns = GetFillPatternElementWrappers(doc);
        var linePatterns = GetLinePatternElementWrappers(doc);
        foreach (var configuration in configurations)
        {
            foreach (var baseCondition in configuration.Conditions)
            {
                switch (baseCondition)
                {
                    case ByParameterValuesCondition cond:
                        // By-parameter conditions are restricted to a single, ungrouped equality
                        // parameter.
                        cond.ElementApplyFilter.DisableGroupEqualityParameters = true;
                        cond.ElementApplyFilter.EqualityParametersMaximumCount = 1;
                        foreach (var paramColor in cond.ParameterColors)
                        {
                            // При открытии старого формата fillPatternName и linePatternName пустые
                            // При открытии нового формата fillPattern и linePattern могут быть
                            // null в случаях, когда паттерн не создавался пользователем вручную в настройках экземпляра
                            var fillPatternName = paramColor.FillPatternName;
                            var linePatternName = paramColor.LinePatternName;
                            // Index 0 is the empty placeholder, so index 1 is the alphabetically
                            // first real drafting pattern.
                            paramColor.FillPattern = fillPatterns.FirstOrDefault(p => p.Name == fillPatternName)
                                             ?? fillPatterns[1];
                            paramColor.LinePattern = linePatterns.FirstOrDefault(p => p.Name == linePatternName)
                                                     ?? new LinePatternElementWrapper();
                            // Должны быть всегда сохранены, чтобы использовать при необходимости очищения данных
                            paramColor.FillPatternName = fillPatternName;
                            paramColor.LinePatternName = linePatternName;
                            
                            // The original colours are copied only once; later calls find
                            // HasOriginalColor set and keep the first snapshot.
                            if (!paramColor.HasOriginalColor)
                            {
                                paramColor.OriginalColor = paramColor.Color;
                                paramColor.OriginalColorEdges = paramColor.ColorEdges;
                                paramColor.HasOriginalColor = true;
                            }
                        }

                        break;
                    case StandardCondition cond:
                    {
                        // При открытии старого формата fillPatternName и linePatternName пустые
                        // При открытии нового формата fillPattern и linePattern могут быть - null в случаях, когда паттерн не создавался пользователем вручную в настройках экземпляра
                        var fillPatternName = cond.FillPatternName;
                        var linePatternName = cond.LinePatternName;
                        // Uses the same lookup and fallbacks as the parameter colours: an
                        // unmatched fill name gives fillPatterns[1], and an unmatched line name
                        // gives a new empty wrapper.
                        cond.FillPattern = fillPatterns.FirstOrDefault(p => p.Name == fillPatternName)
                                           ?? fillPatterns[1];
                        cond.LinePattern = linePatterns.FirstOrDefault(p => p.Name == linePatternName)
                                           ?? new LinePatternElementWrapper();
                        // Должны быть всегда сохранены, чтобы использовать при необходимости очищения данных
                        cond.FillPatternName = fillPatternName;
                        cond.LinePatternName = linePatternName;
                        break;
                    }
                }
            }
        }
    }

    public IList<FillPatternElementWrapper> GetFillPatternElementWrappers(Document doc)
    {
        // A document seen before gets its cached list back, and later changes to its patterns are
        // not picked up.
        if(_storageFillPatternElements.TryGetValue(doc.GetHashCode(), out var result))
            return result;
        result = GetFillPatternElementWrappersInternal(doc);
        _storageFillPatternElements.Add(doc.GetHashCode(), result);
        return result;
    }
    public IList<LinePatternElementWrapper> GetLinePatternElementWrappers(Document doc)
    {
        if(_storageLinePatternElements.TryGetValue(doc.GetHashCode(), out var result))
            return result;
        result = GetLinePatternElementWrappersInternal(doc);
        _storageLinePatternElements.Add(doc.GetHashCode(), result);
        return result;
    }

    private List<FillPatternElementWrapper> GetFillPatternElementWrappersInternal(Document doc)
    {
        var fillPatterns = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement)).OfType<FillPatternElement>().ToList();
        var result = new List<FillPatternElementWrapper>();
        foreach (FillPatternElement fillPattern in fillPatterns)
        {
            // Only drafting-target fill patterns are kept; model patterns are skipped.
            if(fillPattern.GetFillPattern().Target == FillPatternTarget.Model)
                continue;
            result.Add(new FillPatternElementWrapper(fillPattern));
        }
        // Ordinal comparison gives a culture-independent, case-sensitive order.
        result = result.OrderBy(f => f.Name, new OrdinalStringComparer()).ToList();
        
        // The placeholder is inserted after sorting so it always stays at index 0, which the
        // fallback in FillIntoConfigurations relies on.
        result.Insert(0, new FillPatternElementWrapper() );
        return result;
    }

    private IList<LinePatternElementWrapper> GetLinePatternElementWrappersInternal(Document doc)
    {
        var linePatterns = new FilteredElementCollector(doc).OfClass(typeof(LinePatternElement)).OfType<LinePatternElement>().ToList();
        var result = new List<LinePatternElementWrapper>();
        foreach (LinePatternElement linePattern in linePatterns)
        {
            result.Add(new LinePatternElementWrapper(linePattern));
        }
        result = result.OrderBy(l => l.Name, new OrdinalStringComparer()).ToList();
        // As with fills, the empty placeholder heads the sorted list at index 0.
        result.Insert(0, new LinePatternElementWrapper() );
        return result;
    }
}
