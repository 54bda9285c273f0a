using System.Collections;

namespace mprSheetCopy.Models
{
    /// <summary>
    /// Параметр для комманд списка
    /// </summary>
    public class CollectionCommandParameter
    {
        /// <summary>
        /// Коллекция
        /// </summary>
        public IList Collection { get; set; }

        /// <summary>
        /// Элемент
        /// </summary>
        public object Item { get; set; }
    }
}
