/*
 * Keeps the path of a helper project file in the temporary directory and opens and activates it in
 * the running Revit UI. The path is created lazily by GetPlaceHolder or
 * OpenAndActivatePlaceHolder, and the file is saved only when it is not already on disk, so later
 * calls and later sessions reuse it. Closing activates the helper and posts the CloseProject
 * command; errors there are shown rather than thrown.
 */
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace dalnoRex.Services
{
    /// <summary>
    /// Работа со вспомогательным документом
    /// </summary>
    public class PlaceHolderService
    {
        /// <summary>
        /// Null until the first lazy creation; PlaceHolderCreated and ClosePlaceHolderViaCommand
        /// rely on this to know whether a path exists.
        /// </summary>
        private string _placeHolder;

        /// <summary>
        /// Создан ли плейсхолдер
        /// </summary>
        public bool PlaceHolderCreated => !string.IsNullOrEmpty(_placeHolder);

        /// <summary>
        /// Переключиться на вспомогательный документ
        /// </summary>
        public void OpenAndActivatePlaceHolder()
        {
            if (string.IsNullOrEmpty(_placeHolder))
                _placeHolder = CreatePlaceHolder();
            ModPlus.UiApplication.OpenAndActivateDocument(_placeHolder);
        }

        /// <summary>
        /// Получить путь к вспомогательному документу
        /// </summary>
        public string GetPlaceHolder()
        {
            if (string.IsNullOrEmpty(_placeHolder))
                _placeHolder = CreatePlaceHolder();
            return _placeHolder;
        }

        /// <summary>
        /// Переключиться на вспомогательный документ
        /// </summary>
        public void SwitchToPlaceHolder() => ModPlus.UiApplication.OpenAndActivateDocument(_placeHolder);

        /// <summary>
        /// Закрыть документ через команду
        /// <para>Выгружать более надежно через команду</para>
        /// </summary>
        public void ClosePlaceHolderViaCommand()
        {
            // Returns without doing anything if the helper path was never created in this
            // instance.
            if (!PlaceHolderCreated)
                return;
            try
            {
                // The helper is activated first so that the posted CloseProject command acts on
                // it. PostCommand only queues the command, which Revit runs after the current API
                // call returns.
                SwitchToPlaceHolder();
                var commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.CloseProject);
                ModPlus.UiApplication.PostCommand(commandId);
            }
            catch (Exception exception)
            {
                // Failures are shown to the user and swallowed, so the caller carries on as if the
                // close was requested.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private string CreatePlaceHolder()
        {
            // The fixed file name means every instance of this service uses the same file.
            var placeHolder = Path.Combine(Constants.TemporaryDirectory, "autoprocess_placeholder_2023.rvt");
            // An existing file is reused as is; otherwise a new imperial-unit project is created
            // and saved to that path.
            if (!File.Exists(placeHolder))
                ModPlus.UiApplication.Application.NewProjectDocument(UnitSystem.Imperial).SaveAs(placeHolder);
            return placeHolder;
        }
    }
}
