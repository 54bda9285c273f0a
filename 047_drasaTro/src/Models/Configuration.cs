using System.Collections.Generic;

namespace drasaTro.Models
{
    /// <summary>
    /// Набор избранных видов документа
    /// </summary>
    public class Configuration
    {
        /// <summary>Имя набора</summary>
        public string Name { get; set; }

        /// <summary>Идентификаторы видов набора</summary>
        public HashSet<long> ViewIds { get; set; } = new HashSet<long>();

        /// <summary>
        /// Копия набора
        /// </summary>
        public Configuration Clone() => new Configuration { Name = Name, ViewIds = new HashSet<long>(ViewIds) };
    }
}
