using System;
using Autodesk.Revit.UI;

namespace RenbeRia
{
    /// <summary>
    /// Внешнее событие Revit для выполнения действия в контексте API Revit из немодального окна.
    /// Каждый экземпляр держит свое событие: действие, переданное в <see cref="Run"/>, выполняется, когда Revit
    /// обработает событие
    /// </summary>
    public class RevitEvent : IExternalEventHandler
    {
        private readonly ExternalEvent _externalEvent;
        private Action _action;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitEvent"/> class.
        /// </summary>
        public RevitEvent()
        {
            _externalEvent = ExternalEvent.Create(this);
        }

        /// <summary>
        /// Выполнить действие в контексте API Revit
        /// </summary>
        /// <param name="action">Действие</param>
        public void Run(Action action)
        {
            _action = action;
            _externalEvent.Raise();
        }

        /// <inheritdoc/>
        public void Execute(UIApplication app)
        {
            var action = _action;
            _action = null;
            action?.Invoke();
        }

        /// <inheritdoc/>
        public string GetName() => nameof(RevitEvent);
    }
}
