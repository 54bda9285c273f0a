using System;

namespace RenbeRia.Models
{
    /// <summary>
    /// Выбранный в списке параметр
    /// </summary>
    public class SelectedParameterInfo : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedParameterInfo"/> class.
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="key">Ключ параметра (GUID или BuiltInParameter)</param>
        /// <param name="isInstance">Параметр экземпляра</param>
        /// <param name="isKeySelected">Выбран ключ, а не имя</param>
        public SelectedParameterInfo(string name, string key, bool isInstance, bool isKeySelected)
        {
            Name = name;
            Key = key;
            IsInstance = isInstance;
            IsKeySelected = isKeySelected;
        }

        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Ключ параметра
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Параметр экземпляра
        /// </summary>
        public bool IsInstance { get; }

        /// <summary>
        /// Выбран ключ, а не имя
        /// </summary>
        public bool IsKeySelected { get; }
    }
}
