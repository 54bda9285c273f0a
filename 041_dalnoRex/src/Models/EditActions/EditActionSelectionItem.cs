using System;
using dalnoRex.Abstractions;

namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Пункт списка действий: название, описание и тип действия, которое создается из аргументов его конструктора
    /// </summary>
    /// <typeparam name="T">Тип действия</typeparam>
    public class EditActionSelectionItem<T> : IEditActionSelectionItem
        where T : BaseEditAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditActionSelectionItem{T}"/> class.
        /// </summary>
        /// <param name="name">Название</param>
        /// <param name="description">Описание операции</param>
        public EditActionSelectionItem(string name, string description)
        {
            Name = name;
            Description = description;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string Description { get; }

        /// <inheritdoc />
        public BaseEditAction GetAction(params object[] args) => (T)Activator.CreateInstance(typeof(T), args);

        /// <inheritdoc />
        public Type GetActionType() => typeof(T);
    }
}
