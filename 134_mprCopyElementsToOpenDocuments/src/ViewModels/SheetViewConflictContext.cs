using System.Collections.Generic;
using mprCopyElementsToOpenDocuments.Enums;
using mprCopyElementsToOpenDocuments.Helpers;

namespace mprCopyElementsToOpenDocuments.ViewModels
{
    /// <summary>
    /// Выбор действия для вида (легенды) листа, который уже есть в целевом документе
    /// </summary>
    public class SheetViewConflictContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetViewConflictContext"/> class.
        /// </summary>
        /// <param name="destinationDocumentTitle">Целевой документ</param>
        /// <param name="viewName">Имя вида</param>
        /// <param name="isLegend">Вид - легенда</param>
        /// <param name="canUseExisting">Имеющийся вид можно разместить на листе</param>
        public SheetViewConflictContext(string destinationDocumentTitle, string viewName, bool isLegend, bool canUseExisting)
        {
            Message = $"{(isLegend ? "The legend" : "The view")} \"{viewName}\" is already in the document \"{destinationDocumentTitle}\"";
            Options.Add(new SheetViewConflictOption(SheetViewDuplicateAction.CreateCopy, "Create a copy"));
            if (canUseExisting)
                Options.Add(new SheetViewConflictOption(SheetViewDuplicateAction.UseExisting, "Use the existing one"));
            Options.Add(new SheetViewConflictOption(SheetViewDuplicateAction.Replace, "Replace the existing one"));
            Options.Add(new SheetViewConflictOption(SheetViewDuplicateAction.Abort, "Skip the sheet"));
            SelectedOption = Options[0];
        }

        /// <summary>
        /// Сообщение о конфликте
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Возможные действия
        /// </summary>
        public List<SheetViewConflictOption> Options { get; } = new List<SheetViewConflictOption>();

        /// <summary>
        /// Выбранное действие
        /// </summary>
        public SheetViewConflictOption SelectedOption { get; set; }

        /// <summary>
        /// Применить действие ко всем следующим конфликтам
        /// </summary>
        public bool ApplyToAll { get; set; }

        /// <summary>
        /// Выбор пользователя (null, пока он не подтвержден)
        /// </summary>
        public SheetViewConflictResult Result { get; private set; }

        /// <summary>
        /// Подтвердить выбор
        /// </summary>
        public void Accept() => Result = new SheetViewConflictResult(SelectedOption.Action, ApplyToAll);
    }
}
