/*
 * Keeps Revit dialogs from blocking work for as long as an instance lives. The constructor hooks
 * the application's DialogBoxShowing event and Dispose unhooks it, so callers wrap the guarded
 * operation in a using block. Every dialog raised meanwhile is logged as a warning tagged with the
 * operation name and then answered automatically: task dialogs with Close, all others with IdOk.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using mideDor.Commands;

namespace mideDor.Services.Impl.Common
{
    /// <summary>
    /// Подавление диалогов Revit, которые могут возникать при работе
    /// плагина в фоновом режиме (например, диалог проблем при проверке и
    /// регенерации модели). При возникновении диалога попытка фиксируется
    /// в журнале, чтобы investigate причину появления.
    /// </summary>
    public sealed class DialogSuppressionScope : IDisposable
    {
        /// <summary>
        /// Result code handed to OverrideResult for message boxes and for any dialog type that no
        /// specific case matches.
        /// </summary>
        private const int IdOk = 1;
        
        private readonly UIApplication _uiApplication;
        private readonly string _operationName;
        private bool _disposed;

        
        public DialogSuppressionScope(UIApplication uiApplication, string operationName)
        {
            _uiApplication = uiApplication;
            _operationName = operationName;
            // Removing the handler before adding it leaves exactly one subscription of this
            // instance's handler on the application.
            _uiApplication.DialogBoxShowing -= OnDialogBoxShowing;
            _uiApplication.DialogBoxShowing += OnDialogBoxShowing;
        }

        
        public void Dispose()
        {
            // Repeated Dispose calls return here, so the handler is removed at most once.
            if (_disposed)
                return;

            _disposed = true;
            _uiApplication.DialogBoxShowing -= OnDialogBoxShowing;
        }

        private void OnDialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            try
            {
                // The more specific event-argument types are tested first, and anything else falls
                // to the default branch.
                switch (e)
                {
                    case TaskDialogShowingEventArgs taskDialog:
                        PrintCommand.Logger?.Warn(
                            $"[DialogSuppression] {_operationName}: подавлен TaskDialog. " +
                            $"DialogId: \"{taskDialog.DialogId}\", сообщение: \"{taskDialog.Message}\"",
                            nameof(OnDialogBoxShowing));
                        // Task dialogs get the TaskDialogResult.Close value cast to int, not IdOk.
                        taskDialog.OverrideResult((int)TaskDialogResult.Close);
                        break;
                    case MessageBoxShowingEventArgs messageBox:
                        PrintCommand.Logger?.Warn(
                            $"[DialogSuppression] {_operationName}: подавлен MessageBox. " +
                            $"DialogId: \"{messageBox.DialogId}\", тип: {messageBox.DialogType}, " +
                            $"сообщение: \"{messageBox.Message}\"",
                            nameof(OnDialogBoxShowing));
                        messageBox.OverrideResult(IdOk);
                        break;
                    default:
                        PrintCommand.Logger?.Warn(
                            $"[DialogSuppression] {_operationName}: подавлен диалог {e.GetType().Name}. " +
                            $"DialogId: \"{e.DialogId}\"",
                            nameof(OnDialogBoxShowing));
                        e.OverrideResult(IdOk);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Any failure while logging or overriding is only logged as an error, and the
                // exception does not leave the handler.
                PrintCommand.Logger?.Error(
                    $"[DialogSuppression] {_operationName}: не удалось подавить диалог " +
                    $"{e.GetType().Name}, DialogId: \"{e.DialogId}\"",
                    exception,
                    nameof(OnDialogBoxShowing));
            }
        }
    }
}
