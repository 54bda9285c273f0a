namespace ModPlusAPI.Mvvm
{
    using System.Collections.Generic;

    /// <summary>
    /// Значения привязок MultiBinding, переданные команде одним параметром
    /// </summary>
    public class MultiBindingValues
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiBindingValues"/> class.
        /// </summary>
        /// <param name="values">Значения привязок</param>
        public MultiBindingValues(object[] values)
        {
            Values = new List<object>(values);
        }

        /// <summary>
        /// Значения привязок по порядку
        /// </summary>
        public List<object> Values { get; }
    }
}
