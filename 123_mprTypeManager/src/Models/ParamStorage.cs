using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace mprTypeManager.Models;

/// <summary>
/// Параметры выбранных типов: по одной строке на параметр, который есть у каждого из них
/// </summary>
public class ParamStorage
{
    private readonly ObservableCollection<SummaryParameter> _parameters = new ();

    public ParamStorage()
    {
        ParametersView = CollectionViewSource.GetDefaultView(_parameters);
        ParametersView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(SummaryParameter.GroupParameter)));
    }

    /// <summary>
    /// Строки параметров, сгруппированные по группам параметров
    /// </summary>
    public ICollectionView ParametersView { get; }

    /// <summary>
    /// Строки параметров
    /// </summary>
    public IReadOnlyList<SummaryParameter> Parameters => _parameters;

    public void Clear() => _parameters.Clear();

    /// <summary>
    /// Собрать строки параметров выбранных типов
    /// </summary>
    /// <param name="typeItems">Выбранные типы</param>
    public void Set(IEnumerable<TypeItem> typeItems)
    {
        var types = typeItems.ToList();
        var summaries = new List<SummaryParameter>();
        foreach (var paramItem in types.SelectMany(t => t.ParamItems))
        {
            if (!summaries.Any(s => s.TryAdd(paramItem)))
                summaries.Add(new SummaryParameter(paramItem));
        }

        foreach (var summary in summaries.Where(s => s.Count == types.Count))
            _parameters.Add(summary);
    }
}
