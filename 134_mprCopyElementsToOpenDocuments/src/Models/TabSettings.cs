using mprCopyElementsToOpenDocuments.Enums;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Настройки копирования вкладки окна
/// </summary>
public class TabSettings
{
    /// <summary>
    /// Общая стратегия обработки дубликатов типов при копировании
    /// </summary>
    public GeneralDuplicateAction GeneralDuplicateAction { get; set; } = GeneralDuplicateAction.UseDestinationTypes;

    /// <summary>
    /// Действие для типов (семейств, групп, сборок), уже имеющихся в документе
    /// </summary>
    public DuplicateAction TypesDuplicateAction { get; set; } = DuplicateAction.DefaultBehavior;

    /// <summary>
    /// Действие для видов и листов, уже имеющихся в документе
    /// </summary>
    public DuplicateAction ViewsDuplicateAction { get; set; } = DuplicateAction.DefaultBehavior;

    /// <summary>
    /// Действие для фильтров, уже имеющихся в документе
    /// </summary>
    public DuplicateAction FiltersDuplicateAction { get; set; } = DuplicateAction.DefaultBehavior;

    /// <summary>
    /// Действие для цветовых схем, уже имеющихся в документе
    /// </summary>
    public DuplicateAction ColorSchemesDuplicateAction { get; set; } = DuplicateAction.DefaultBehavior;

    /// <summary>
    /// Действие для видов, размещенных на копируемых листах, уже имеющихся в документе
    /// </summary>
    public SheetViewDuplicateAction SheetViewsDuplicateAction { get; set; } = SheetViewDuplicateAction.CreateCopy;

    /// <summary>
    /// Точка привязки вставки элементов модели
    /// </summary>
    public InsertionReference InsertionReference { get; set; } = InsertionReference.InternalOrigin;

    /// <summary>
    /// Подавлять предупреждения
    /// </summary>
    public bool SuppressWarnings { get; set; }

    /// <summary>
    /// Закрывать виды (спецификации), открытые при копировании
    /// </summary>
    public bool CloseOpenedSchedule { get; set; } = true;
}
