namespace RenbeRia.Enums
{
    /// <summary>
    /// Условие сравнения значения параметра
    /// </summary>
    public enum ParameterEqualityType
    {
        /// <summary>Равно</summary>
        Equals,

        /// <summary>Не равно</summary>
        NotEquals,

        /// <summary>Содержит</summary>
        Contains,

        /// <summary>Не содержит</summary>
        NotContains,

        /// <summary>Начинается с</summary>
        BeginWith,

        /// <summary>Больше</summary>
        Greater,

        /// <summary>Больше или равно</summary>
        GreaterOrEqual,

        /// <summary>Меньше</summary>
        Less,

        /// <summary>Меньше или равно</summary>
        LessOrEqual,

        /// <summary>Параметр есть</summary>
        Presence,

        /// <summary>Параметра нет</summary>
        Absence,

        /// <summary>Значение не задано</summary>
        HasNoValue
    }
}
