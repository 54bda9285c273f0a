using System;

namespace RenbeRia
{
    /// <summary>
    /// Выполнение действий в контексте API Revit из немодального окна (через внешнее событие Revit, как
    /// <see cref="RenbeRiaEvent"/>)
    /// </summary>
    public class RevitEvent
    {
        /// <summary>
        /// Выполнить действие, когда Revit обработает внешнее событие
        /// </summary>
        /// <param name="action">Действие</param>
        public void Run(Action action) => RenbeRiaEvent.Run(action);
    }
}
