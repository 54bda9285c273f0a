using System;
using Autodesk.Revit.UI;

namespace RenbeRia
{
    /// <summary>
    /// Выполнение действия в контексте API Revit из немодального окна: через внешнее событие Revit
    /// </summary>
    public static class RenbeRiaEvent
    {
        private static readonly ActionHandler Handler = new ActionHandler();
        private static ExternalEvent _externalEvent;

        /// <summary>
        /// Выполнить действие, когда Revit обработает внешнее событие
        /// </summary>
        /// <param name="action">Действие</param>
        public static void Run(Action action)
        {
            Handler.Action = action;
            _externalEvent ??= ExternalEvent.Create(Handler);
            _externalEvent.Raise();
        }

        private class ActionHandler : IExternalEventHandler
        {
            public Action Action { get; set; }

            public void Execute(UIApplication app)
            {
                var action = Action;
                Action = null;
                action?.Invoke();
            }

            public string GetName() => nameof(RenbeRiaEvent);
        }
    }
}
