using System;
using dalnoRex.Models.EditActions;

namespace dalnoRex.Abstractions
{
    /// <summary>
    /// Элемент, который может быть выбран на сборке параметров
    /// </summary>
    public interface IEditActionSelectionItem
    {
        /// <summary>
        /// Название
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Описание операции
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Операция манияпуляции со значением
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        BaseEditAction GetAction(params object[] args);

        /// <summary>
        /// Тип результирующей операции
        /// </summary>
        /// <returns></returns>
        Type GetActionType();
    }
}
