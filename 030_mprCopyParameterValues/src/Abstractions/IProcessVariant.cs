namespace mprCopyParameterValues.Abstractions;

using mprCopyParameterValues.ViewModels;

/// <summary>
/// Вариант последи копирования параметров
/// </summary>
public interface IProcessVariant
{
    /// <summary>
    /// Наименование
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Префикс файла для этого варианта
    /// </summary>
    string FilePrefix { get; }

    /// <summary>
    /// Имя XML узла
    /// </summary>
    string XmlNodeName { get; }

    /// <summary>
    /// Набор правил для этого варианта
    /// </summary>
    CopyRuleSet RuleSet { get; }
}
