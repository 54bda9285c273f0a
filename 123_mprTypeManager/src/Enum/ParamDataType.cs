namespace mprTypeManager.Enum;

/// <summary>
/// Тип данных параметра (по нему выбирается шаблон ячейки)
/// </summary>
public enum ParamDataType
{
    /// <summary>Текст</summary>
    String,

    /// <summary>Число (в единицах отображения)</summary>
    Double,

    /// <summary>Целое</summary>
    Integer,

    /// <summary>Да/Нет</summary>
    Bool,

    /// <summary>Ссылка на элемент</summary>
    Reference,

    /// <summary>Рабочий набор</summary>
    WorkSet
}
