/*
 * Holds the shared, UI-bindable state of a parameter copy rule: its rule type, the target
 * parameter name pattern, an optional result prefix and suffix, and rounding settings. The prefix,
 * suffix and rounding setters raise property change notifications only when the value actually
 * changes, so bound views are not refreshed on redundant assignments. The removal command hands
 * the rule to its parent rule set, so a parent must be assigned before that command runs. Derived
 * classes supply the XML persistence.
 */
namespace mprCopyParameterValues.Abstractions;

using System.Windows.Input;
using System.Xml.Linq;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprCopyParameterValues.Enums;
using mprCopyParameterValues.ViewModels;
using mprCopyParameterValues.ViewModels.Patterns;

public abstract class BaseParameterCopyRule : ObservableObject, IXmlSaveable
{
    private CopyRuleSet? _parentRuleSet;
    private string? _resultPrefix;
    private string? _resultSuffix;
    private bool _roundResult;
    /// <summary>
    /// Default rounding type for a new rule; RoundResult itself starts false.
    /// </summary>
    private RoundType _roundType = RoundType.Hundreds;

    /// <summary>
    /// Derived rules fix their rule type here. Each rule gets its own target name pattern instance,
    /// which stays for the rule's lifetime because the property has no setter.
    /// </summary>
    protected BaseParameterCopyRule(CopyRuleType ruleType)
    {
        RuleType = ruleType;

        TargetParameterNamePattern = new ParameterNamePattern();
    }

    /// <summary>
    /// Родительский набор правил
    /// </summary>
    public CopyRuleSet? ParentRuleSet
    {
        get => _parentRuleSet;
        set
        {
            // Unlike the other setters, this one notifies even when the same value is assigned
            // again.
            _parentRuleSet = value;
            OnPropertyChanged(nameof(ParentRuleSet));
        }
    }

    /// <summary>
    /// Тип правила
    /// </summary>
    public CopyRuleType RuleType { get; protected set; }

    /// <summary>
    /// Паттерн имени целевого параметра
    /// </summary>
    public ParameterNamePattern TargetParameterNamePattern { get; }

    /// <summary>
    /// Префикс результата
    /// </summary>
    public string? ResultPrefix
    {
        get => _resultPrefix;
        set
        {
            if (_resultPrefix == value)
                return;

            _resultPrefix = value;
            OnPropertyChanged(nameof(ResultPrefix));
        }
    }

    /// <summary>
    /// Суффикс результата
    /// </summary>
    public string? ResultSuffix
    {
        get => _resultSuffix;
        set
        {
            if (_resultSuffix == value)
                return;

            _resultSuffix = value;
            OnPropertyChanged(nameof(ResultSuffix));
        }
    }

    /// <summary>
    /// Следует ли округлять результат
    /// </summary>
    public bool RoundResult
    {
        get => _roundResult;
        set
        {
            if (_roundResult == value)
                return;

            _roundResult = value;
            OnPropertyChanged(nameof(RoundResult));
        }
    }

    /// <summary>
    /// Тип округления
    /// </summary>
    public RoundType RoundType
    {
        get => _roundType;
        set
        {
            if (_roundType == value)
                return;

            _roundType = value;
            OnPropertyChanged(nameof(RoundType));
        }
    }

    /// <summary>
    /// Команда - удаление правила
    /// </summary>
    public ICommand Remove => new RelayCommand(() => ParentRuleSet!.RemoveRule(this));

    /// <summary>
    /// Localized captions and tooltips for the rule editor; the prefix and suffix tooltips read the
    /// same language key.
    /// </summary>
    public static string TitlePrefix => Language.GetCommonItem("prefix")!;

    public static string ToolTipPrefix => Language.GetItem("h56")!;

    public static string TitleSuffix => Language.GetCommonItem("suffix")!;

    public static string ToolTipSuffix => Language.GetItem("h56")!;

    public static string TitleRoundResult => Language.GetItem("h55")!;

    public static string ToolTipRoundResult => Language.GetItem("h75")!;

    public static string TitlePreview => Language.GetItem("h52")!;

    public abstract XElement GetAsXElement();
    
    public abstract void SetFromXElement(XElement xElement);
}
