using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace RenbeRia
{
    /// <summary>
    /// Очередь действий, выполняемых в контексте API Revit из немодального окна: каждое поставленное действие
    /// выполняется по порядку, когда Revit обработает внешнее событие очереди
    /// </summary>
    public class RevitEvent : IExternalEventHandler
    {
        private readonly Queue<Action> _actions = new Queue<Action>();
        private ExternalEvent _externalEvent;

        /// <summary>
        /// Поставить действие в очередь
        /// </summary>
        /// <param name="action">Действие</param>
        public void Run(Action action)
        {
            lock (_actions)
                _actions.Enqueue(action);
            _externalEvent ??= ExternalEvent.Create(this);
            _externalEvent.Raise();
        }

        /// <inheritdoc />
        public void Execute(UIApplication app)
        {
            while (true)
            {
                Action action;
                lock (_actions)
                {
                    if (_actions.Count == 0)
                        return;
                    action = _actions.Dequeue();
                }

                action();
            }
        }

        /// <inheritdoc />
        public string GetName() => nameof(RevitEvent);
    }
}
