using RenbeRia;
using mprCopyElementsToOpenDocuments.Enums;
using mprCopyElementsToOpenDocuments.ViewModels;
using mprCopyElementsToOpenDocuments.Views;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Модальные диалоги копирования листов.
    /// </summary>
    public static class SheetCopyDialogs
    {
        /// <summary>
        /// Конфликт имени вида один раз для всей транзакции: пропуск, автопереименование, замена существующего или отмена.
        /// </summary>
        public static SheetViewConflictResult AskViewConflict(
            string destinationDocumentTitle,
            string viewName,
            bool isLegend,
            bool canUseExisting)
        {
            // The user's choice comes back through the context's Result once the modal window
            // closes.
            var vm = new SheetViewConflictContext(destinationDocumentTitle, viewName, isLegend, canUseExisting);
            var win = new SheetViewConflictWindow
            {
                DataContext = vm
            };
            // Closing the window without confirming, or leaving no result, is treated as
            // cancelling the whole operation.
            if (ModPlus.ShowModal(win) != true || vm.Result == null)
            {
                return new SheetViewConflictResult(SheetViewDuplicateAction.Abort, false);
            }

            return vm.Result;
        }
    }
}
