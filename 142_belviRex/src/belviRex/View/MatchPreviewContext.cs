/*
 * Builds a bindable preview of how one rule of a strategy matches values, using
 * MatchService.Collect, and exposes the matched groups, a text summary and any error message. The
 * constructor stores the strategy, rule and key and reads the initial links flag from
 * configuration. It then collects once right away, and every later change of IsCollectFromLinks
 * collects again. Each refresh replaces the Groups collection instead of editing it. It then
 * raises change notifications for every result property, including the derived IsEmptyResult and
 * HasError.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using belviRex.Models;
using belviRex.Services;

namespace belviRex.View;

/// <summary>Предварительный просмотр сопоставления для VM сводного окна и палитры</summary>
public class MatchPreviewContext : ObservableObject
{
    private readonly Strategy _strategy;
    private readonly Rule _rule;
    private readonly MatchKey _matchKey;
    private bool _isCollectFromLinks;

    /// <summary>Инициализация просмотра для варианта сопоставления стратегии</summary>
    /// <param name="strategy">Стратегия</param>
    /// <param name="rule">Вариант сопоставления</param>
    /// <param name="matchKey">Ключ сопоставления варианта</param>
    public MatchPreviewContext(Strategy strategy, Rule rule, MatchKey matchKey)
    {
        _strategy = strategy;
        _rule = rule;
        _matchKey = matchKey;
        // The field is set directly, not through the setter, so Refresh runs only once during
        // construction.
        _isCollectFromLinks = MatchService.IsCollectFromLinksByConfiguration();
        Refresh();
    }

    /// <summary>Привязка к флажку "Собирать с подключенных моделей"</summary>
    public bool IsCollectFromLinks
    {
        get => _isCollectFromLinks;
        set
        {
            // Setting the same value returns early, so no redundant collection runs.
            if (_isCollectFromLinks == value)
                return;

            _isCollectFromLinks = value;
            OnPropertyChanged();
            Refresh();
        }
    }

    /// <summary>Пары сопоставленных значений</summary>
    public ObservableCollection<MatchGroupInfo> Groups { get; private set; }

    /// <summary>Сводка по результату</summary>
    public string Summary { get; private set; }

    /// <summary>Сообщение об ошибке сбора данных</summary>
    public string ErrorMessage { get; private set; }

    /// <summary>Сбор выполнен, но пар для отображения нет</summary>
    public bool IsEmptyResult => Groups.Count == 0 && string.IsNullOrEmpty(ErrorMessage);

    /// <summary>Есть ошибка сбора данных</summary>
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    private void Refresh()
    {
        // A failed collection leaves Groups empty but not null and fills ErrorMessage, so HasError
        // is true and IsEmptyResult is false.
        try
        {
            var data = MatchService.Collect(_strategy, _rule, _matchKey, _isCollectFromLinks);
            Groups = new ObservableCollection<MatchGroupInfo>(data.Groups);
            Summary = BuildSummary(data);
            ErrorMessage = null;
        }
        catch (Exception exception)
        {
            Groups = new ObservableCollection<MatchGroupInfo>();
            Summary = null;
            ErrorMessage = exception.Message;
        }

        // The result properties have private setters that raise nothing, so every one, including
        // the derived flags, is announced here after both branches.
        OnPropertyChanged(nameof(Groups));
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(ErrorMessage));
        OnPropertyChanged(nameof(IsEmptyResult));
        OnPropertyChanged(nameof(HasError));
    }

    private static string BuildSummary(MatchPreviewData data)
    {
        var parts = new System.Collections.Generic.List<string>
        {
            string.Format(
                Language.GetItem("t203"),
                data.Groups.Count(g => !g.HasError),
                data.Groups.Count(g => g.IsMatched),
                data.SourceTotal,
                data.TargetTotal)
        };

        // The second line is added only when either side has items without a value. For example,
        // counts 0 and 3 add it, while 0 and 0 leave a one-line summary.
        if (data.SourceWithoutValue > 0 || data.TargetWithoutValue > 0)
        {
            parts.Add(string.Format(
                Language.GetItem("t204"),
                data.SourceWithoutValue,
                data.TargetWithoutValue));
        }

        return string.Join(Environment.NewLine, parts);
    }
}
