/*
 * Base class for services that edit the active Revit document. `Document` is read from
 * `ModPlus.UiApplication` again on each access, so it follows whichever document is active at the
 * time of the call. Derived services wrap their edits either in a transaction group or in a single
 * transaction. The group commits or rolls back based on the action's result, and the single
 * transaction raises a `UserException` when the commit fails.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI.Exceptions;
using Language = ModPlusAPI.Language;

namespace zenneTec.Services
{
    /// <summary>
    /// Базовый сервис
    /// </summary>
    public abstract class BaseService
    {
        /// <summary>
        /// Активный документ
        /// </summary>
        protected Document Document => ModPlus.UiApplication.ActiveUIDocument.Document;

        /// <summary>
        /// Выполняет действие в группе транзакций и подтверждает или откатывает результат
        /// </summary>
        protected bool InvokeInTransactionGroup(string transactionGroupName, Func<bool> action)
        {
            // The `using` disposes the group on every exit path, including the rethrow below.
            using var transactionGroup = new TransactionGroup(Document, transactionGroupName);
            transactionGroup.Start();
            bool? done;
            try
            {
                // The action runs inner transactions itself. The group only decides whether to
                // keep them all together or drop them all.
                done = action.Invoke();
            }
            catch
            {
                // Rolls back the changes made before the exception and then rethrows the original
                // exception, so the caller gets the real error and no partial edits remain.
                transactionGroup.RollBack();
                throw;
            }
            // `Assimilate` merges the inner transactions into one undo entry. A `false` result
            // discards them all.
            if (done.HasValue && done.Value)
                transactionGroup.Assimilate();
            else
                transactionGroup.RollBack();

            return done.HasValue && done.Value;
        }

        /// <summary>
        /// Invoke action in transaction
        /// </summary>
        /// <param name="transactionName">Transaction name</param>
        /// <param name="action">Action</param>
        /// <exception cref="UserException"></exception>
        protected void InvokeInTransaction(string transactionName, Action action)
        {
            // If the action throws, the exception passes straight out. Disposing the started
            // transaction then rolls it back.
            using (var t = new Transaction(Document, transactionName))
            {
                WarningSwallower.Set(t);
                t.Start();
                action.Invoke();
                // Any status other than `Committed` ends in a localized `UserException` rather
                // than a silent return.
                if (t.Commit() == TransactionStatus.Committed) return;
                throw new UserException(Language.GetItem("err21"), true, false);
            }
        }
    }
}
