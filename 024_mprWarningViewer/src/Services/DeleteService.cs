/*
 * Deletes the model elements behind failing-element wrappers, either one at a time or for a whole
 * collection, and calls RemoveElement on each wrapper after its element is deleted. The single
 * form shows an exception box on failure. The collection form gathers failures into a result
 * report that is shown at the end.
 */
using System;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using RenbeRia;
using mprWarningViewer.Models;
using System.Collections;

namespace mprWarningViewer.Services
{
    public static class DeleteService
    {
        /// <summary>
        /// Does nothing if the id no longer resolves in the document. RemoveElement runs only after
        /// the commit; an exception from the delete or the commit skips it and is shown to the
        /// user.
        /// </summary>
        public static void Delete(ElementId id, Document document, FailingElementWrapper element)
        {
            if (document.GetElement(id) != null)
            {
                try
                {
                    using (var t = new Transaction(document, Language.GetItem("t0")))
                    {
                        t.Start();
                        document.Delete(id);
                        t.Commit();
                    }

                    element.RemoveElement();
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(new UserException(Language.GetItem("t21") + ": " + exception.Message, true, false));
                }
            }
        }

        /// <summary>
        /// Items that are not wrappers, and wrappers whose element is gone, are skipped. All
        /// deletions share one transaction inside a group that is assimilated into a single undo
        /// entry. An error on one element is recorded with its name and id, and the loop continues.
        /// </summary>
        public static void Delete(IEnumerable collection, Document document)
        {
            var resultService = new ResultService();

            using (var tg = new TransactionGroup(document))
            {

                tg.Start();

                using (var t = new Transaction(document, Language.GetItem("t0")))
                {
                    t.Start();
                    foreach (var i in collection)
                        if (i is FailingElementWrapper element &&
                            document.GetElement(element.Id) != null)
                        {
                            try
                            {
                                document.Delete(element.Id);
                                element.RemoveElement();
                            }
                            catch (Exception exception)
                            {
                                resultService.Add($"{Language.GetItem("t21")}: {element.Name}. {Language.GetCommonItem("error")}: {exception.Message}", element.Id.ToString(), ResultItemType.Error);
                            }
                        }
                    t.Commit();
                }

                tg.Assimilate();
            }

            // The report is shown with the Revit window as its owner, after the transaction group
            // has closed.
            resultService.Show(ModPlus.GetRevitWindowHandle(), null, "; ");
        }
    }
}
