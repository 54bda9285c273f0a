// Stand-in of the Revit API for running the add-ins here: transactions, sub-transactions and transaction groups.
// Each one snapshots the document when it starts; a roll-back restores the snapshot.
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Each transaction kind pushes a scope with a snapshot onto the document's open-scope list and
    /// may end only while it is the last entry, so scopes close innermost first; a roll-back
    /// restores that scope's snapshot, and Transaction.Commit also runs failure processing first
    /// and raises the document-changed event after.
    /// </summary>
    internal enum TransactionScopeKind
    {
        Group,
        Transaction,
        SubTransaction,
    }

    internal sealed class TransactionScope
    {
        public TransactionScope(TransactionScopeKind kind, Snapshot snapshot)
        {
            Kind = kind;
            Snapshot = snapshot;
        }

        public TransactionScopeKind Kind { get; }

        public Snapshot Snapshot { get; }
    }

    /// <summary>What the transaction kinds share: start, commit, roll back and the status.</summary>
    public abstract class TransactionBase : IDisposable
    {
        private readonly TransactionScopeKind _kind;
        private TransactionScope _scope;

        private protected TransactionBase(Document document, string name, TransactionScopeKind kind)
        {
            Document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            Name = name;
            _kind = kind;
        }

        internal Document Document { get; }

        private protected string Name { get; set; }

        /// <summary>
        /// This is always true here, unlike Revit, where the object stops being valid once it has
        /// been disposed.
        /// </summary>
        public bool IsValidObject => true;

        private protected TransactionStatus Status { get; set; } = TransactionStatus.Uninitialized;

        public TransactionStatus GetStatus() => Status;

        public bool HasStarted() => Status != TransactionStatus.Uninitialized;

        private protected TransactionStatus Begin()
        {
            if (Status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            var open = Document.OpenScopes;
            switch (_kind)
            {
                case TransactionScopeKind.Transaction when open.Any(s => s.Kind == TransactionScopeKind.Transaction):
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted: another transaction is open.");
                case TransactionScopeKind.SubTransaction when open.All(s => s.Kind == TransactionScopeKind.Group):
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction can only be started inside a transaction.");
                case TransactionScopeKind.Group when open.Any(s => s.Kind != TransactionScopeKind.Group):
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction group can't be started inside a transaction.");
            }

            _scope = new TransactionScope(_kind, Snapshot.Take(Document));
            open.Add(_scope);
            Status = TransactionStatus.Started;
            return Status;
        }

        private protected TransactionStatus End(bool commit)
        {
            if (Status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            var open = Document.OpenScopes;
            if (open.LastOrDefault() != _scope)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("An inner transaction is still open.");
            if (!commit)
                _scope.Snapshot.Restore();
            open.Remove(_scope);
            Status = commit ? TransactionStatus.Committed : TransactionStatus.RolledBack;
            return Status;
        }

        /// <summary>An open transaction that is dropped unfinished is rolled back.</summary>
        public void Dispose()
        {
            if (Status == TransactionStatus.Started && Document.OpenScopes.LastOrDefault() == _scope)
                End(false);
        }
    }

    public class Transaction : TransactionBase
    {
        private FailureHandlingOptions _failureHandlingOptions = new FailureHandlingOptions();

        public Transaction(Document document) : base(document, null, TransactionScopeKind.Transaction)
        {
        }

        public Transaction(Document document, string name) : base(document, name, TransactionScopeKind.Transaction)
        {
        }

        public string GetName() => Name;

        public void SetName(string name) => Name = name;

        public TransactionStatus Start() => Start(Name);

        public TransactionStatus Start(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A transaction needs a name.");
            Name = name;
            return Begin();
        }

        /// <summary>Commits; the failures posted in the transaction go first to its preprocessor, then to the
        /// application's FailuresProcessing handlers; an error left unresolved rolls the transaction back.</summary>
        public TransactionStatus Commit() => Commit(_failureHandlingOptions);

        public TransactionStatus Commit(FailureHandlingOptions options)
        {
            if (Status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            var result = FailureProcessing.Process(Document, this, options);
            if (result == FailureProcessingResult.ProceedWithRollBack)
                return End(false);
            Document.TransactionNames.Add(Name);
            var changes = Document.OpenScopes.Last().Snapshot.ChangedElements(Document);
            End(true);
            Document.Application.RaiseDocumentChanged(Document, Name, changes);
            return Status;
        }

        public TransactionStatus RollBack() => End(false);

        /// <summary>
        /// The options are ignored in this stub, unlike Revit, which applies them to the failure
        /// handling of the roll-back.
        /// </summary>
        public TransactionStatus RollBack(FailureHandlingOptions options) => End(false);

        public FailureHandlingOptions GetFailureHandlingOptions() => _failureHandlingOptions;

        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _failureHandlingOptions = options;
    }

    public class SubTransaction : TransactionBase
    {
        public SubTransaction(Document document) : base(document, null, TransactionScopeKind.SubTransaction)
        {
        }

        public TransactionStatus Start() => Begin();

        public TransactionStatus Commit() => End(true);

        public TransactionStatus RollBack() => End(false);
    }

    public class TransactionGroup : TransactionBase
    {
        public TransactionGroup(Document document) : base(document, null, TransactionScopeKind.Group)
        {
        }

        public TransactionGroup(Document document, string name) : base(document, name, TransactionScopeKind.Group)
        {
        }

        public string GetName() => Name;

        public void SetName(string name) => Name = name;

        public TransactionStatus Start() => Begin();

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Begin();
        }

        public TransactionStatus Commit() => End(true);

        /// <summary>
        /// This does the same as Commit here, unlike Revit, where assimilating merges the group's
        /// transactions into one undo item under the group's name and committing keeps them as
        /// separate items.
        /// </summary>
        public TransactionStatus Assimilate() => End(true);

        public TransactionStatus RollBack() => End(false);
    }
}
