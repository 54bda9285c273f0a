using System;
using RenbeRia.Enums;
using ModPlusStyle.Controls;

namespace RenbeRia.Models
{
    /// <summary>
    /// Аргументы выбора элементов
    /// </summary>
    [Obsolete("Use ButtonWithOptionsControl from ModPlusAPI")]
    public class ElementSelectionArgs
    {
        internal ElementSelectionArgs(ModPlusWindow window, ElementsSelectionScope scope)
        {
            Window = window;
            Scope = scope;
        }

        /// <summary>
        /// Окно
        /// </summary>
        public ModPlusWindow Window { get; }

        /// <summary>
        /// Область выбора элементов
        /// </summary>
        public ElementsSelectionScope Scope { get; }
    }
}
