using System.Collections.Generic;

namespace RenbeRia.Abstractions
{
    /// <summary>
    /// Порядок кнопок подкоманд на ленте
    /// </summary>
    public interface ISubCommandsOrder
    {
        /// <summary>
        /// Место каждой подкоманды (с 1) в порядке <see cref="IRibbonSettings.SubPluginsNames"/>
        /// </summary>
        List<int> SubCommandsOrder { get; }
    }
}
