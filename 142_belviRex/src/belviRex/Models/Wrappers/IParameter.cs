namespace belviRex.Models.Wrappers
{
    using System;
    using Autodesk.Revit.DB;
    using Enums;
    using Services;

    /// <summary>
    /// Параметр, в который пишет и из которого читает формула: параметр элемента, подэлемента, глобальный
    /// параметр, идентификатор элемента
    /// </summary>
    internal interface IParameter
    {
        /// <summary>
        /// Имя
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Guid общего параметра (пустой у остальных)
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Встроенный параметр (INVALID у остальных)
        /// </summary>
        BuiltInParameter BuiltInParameter { get; }

        /// <summary>
        /// Тип хранения значения
        /// </summary>
        StorageType StorageType { get; }

        /// <summary>
        /// Есть ли значение
        /// </summary>
        bool HasValue { get; }

        /// <summary>
        /// Значение
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Значение, как его видит пользователь
        /// </summary>
        string AsValueString { get; }

        /// <summary>
        /// Целое значение
        /// </summary>
        int? GetIntegerValue();

        /// <summary>
        /// Записать строку
        /// </summary>
        bool Set(string value);

        /// <summary>
        /// Записать целое
        /// </summary>
        bool Set(int value);

        /// <summary>
        /// Записать ссылку на элемент по его имени или идентификатору
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="cache">Найденные элементы для ссылок</param>
        ProcessResultType SetReference(string value, ReferenceCache cache);
    }
}
