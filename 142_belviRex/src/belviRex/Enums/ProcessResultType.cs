namespace belviRex.Enums
{
    /// <summary>
    /// Результат записи значения в параметр
    /// </summary>
    public enum ProcessResultType
    {
        /// <summary>
        /// Значение записано
        /// </summary>
        Set,

        /// <summary>
        /// Значение записано в исходный элемент
        /// </summary>
        SetToSource,

        /// <summary>
        /// Повторная запись в исходный элемент пропущена
        /// </summary>
        SkipRepeatedSourceAssignment,

        /// <summary>
        /// Значение не изменилось
        /// </summary>
        SkipSameValue,

        /// <summary>
        /// Ошибка
        /// </summary>
        Exception,

        /// <summary>
        /// Неверное выражение
        /// </summary>
        InvalidExpression,

        /// <summary>
        /// Параметр не найден
        /// </summary>
        TargetParameterNotFound,

        /// <summary>
        /// Пустое значение не записывается по настройке формулы
        /// </summary>
        SkipEmptyByFormulaOption,

        /// <summary>
        /// Revit не записал значение
        /// </summary>
        RevitNotSet,

        /// <summary>
        /// Изоляция не найдена
        /// </summary>
        InsulationNotFound,

        /// <summary>
        /// Элемент по значению не найден
        /// </summary>
        ReferenceNotFound,

        /// <summary>
        /// Параметр только для чтения
        /// </summary>
        ReadOnlyParameter,

        /// <summary>
        /// Значение не целое число
        /// </summary>
        ValueNotInteger,

        /// <summary>
        /// Неизвестный тип параметра
        /// </summary>
        UndefinedParameterType,

        /// <summary>
        /// Подходящий тип не найден
        /// </summary>
        NotFoundValidType,

        /// <summary>
        /// Тип с таким именем уже есть
        /// </summary>
        TypeWithSameNameExists,

        /// <summary>
        /// Рабочий набор не найден
        /// </summary>
        WorksetNotFound,

        /// <summary>
        /// Нет данных присвоения
        /// </summary>
        NoAssignmentData,

        /// <summary>
        /// Нельзя записать в исходный элемент из связи
        /// </summary>
        UnableSetToSourceFromLink,

        /// <summary>
        /// Элемент занят другим пользователем
        /// </summary>
        EditedByOtherUser,

        /// <summary>
        /// Нельзя записать в элемент из связи
        /// </summary>
        UnableSetToElementFromLink,

        /// <summary>
        /// Проверка пройдена
        /// </summary>
        CheckSuccess,

        /// <summary>
        /// Проверка не пройдена
        /// </summary>
        CheckFailed,

        /// <summary>
        /// Элемент пропущен
        /// </summary>
        SkipElement,

        /// <summary>
        /// Выражение только для проверки пропущено
        /// </summary>
        SkipCheckOnlyExpression,

        /// <summary>
        /// Пустой ключ группы
        /// </summary>
        SkipEmptyGroupKey,

        /// <summary>
        /// Параметр исходного элемента не найден
        /// </summary>
        SourceParameterNotFound,

        /// <summary>
        /// Нет сопоставленного исходного элемента
        /// </summary>
        SkipNoMatchedSource,

        /// <summary>
        /// Нет связанного исходного элемента
        /// </summary>
        SkipNoRelatedSource,

        /// <summary>
        /// Пустая ссылка не допускается
        /// </summary>
        EmptyReferenceNotAllowed,

        /// <summary>
        /// Несколько типов с таким именем
        /// </summary>
        AmbiguousFamilyType
    }
}
