// Stand-in of the Revit API for running the add-ins here: the arguments of the document events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs
    {
    }

    public class DocumentOpeningEventArgs : RevitAPIEventArgs
    {
        internal DocumentOpeningEventArgs(string pathName) => PathName = pathName;

        public string PathName { get; }
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        internal DocumentOpenedEventArgs(Document document, RevitAPIEventStatus status)
        {
            Document = document;
            Status = status;
        }

        public Document Document { get; }

        public RevitAPIEventStatus Status { get; }
    }

    public class DocumentCreatedEventArgs : RevitAPIEventArgs
    {
        internal DocumentCreatedEventArgs(Document document) => Document = document;

        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosingEventArgs(Document document) => Document = document;

        public Document Document { get; }

        /// <summary>
        /// The id is the document's hash code in this stub, not an id assigned by Revit.
        /// </summary>
        public int DocumentId => Document.GetHashCode();
    }

    public class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosedEventArgs(int documentId, RevitAPIEventStatus status)
        {
            DocumentId = documentId;
            Status = status;
        }

        public int DocumentId { get; }

        public RevitAPIEventStatus Status { get; }
    }

    public class DocumentSavedEventArgs : RevitAPIEventArgs
    {
        internal DocumentSavedEventArgs(Document document) => Document = document;

        public Document Document { get; }
    }

    public class DocumentSavingEventArgs : RevitAPIEventArgs
    {
        internal DocumentSavingEventArgs(Document document) => Document = document;

        public Document Document { get; }
    }

    public class DocumentSavingAsEventArgs : RevitAPIEventArgs
    {
        internal DocumentSavingAsEventArgs(Document document, string pathName)
        {
            Document = document;
            PathName = pathName;
        }

        public Document Document { get; }

        public string PathName { get; }
    }

    public class DocumentSavedAsEventArgs : RevitAPIEventArgs
    {
        internal DocumentSavedAsEventArgs(Document document, string originalPath)
        {
            Document = document;
            OriginalPath = originalPath;
        }

        public Document Document { get; }

        public string OriginalPath { get; }

        /// <summary>
        /// Always Succeeded in this stub, unlike Revit, where a save-as that failed or was
        /// cancelled reports that status.
        /// </summary>
        public RevitAPIEventStatus Status => RevitAPIEventStatus.Succeeded;
    }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document _document;
        private readonly string _transactionName;
        private readonly List<ElementId> _added;
        private readonly List<ElementId> _modified;
        private readonly List<ElementId> _deleted;

        internal DocumentChangedEventArgs(Document document, string transactionName, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
        {
            _document = document;
            _transactionName = transactionName;
            _added = added;
            _modified = modified;
            _deleted = deleted;
        }

        public Document GetDocument() => _document;

        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();

        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();

        public ICollection<ElementId> GetAddedElementIds(ElementFilter filter) =>
            _added.Where(id => filter.PassesFilter(_document.GetElement(id))).ToList();

        public ICollection<ElementId> GetModifiedElementIds(ElementFilter filter) =>
            _modified.Where(id => filter.PassesFilter(_document.GetElement(id))).ToList();

        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();

        /// <summary>
        /// Always TransactionCommitted in this stub, unlike Revit, which also reports undo and
        /// redo.
        /// </summary>
        public UndoOperation Operation => UndoOperation.TransactionCommitted;
    }

    public enum UndoOperation
    {
        TransactionCommitted,
        TransactionUndone,
        TransactionRedone,
    }

    public class DocumentSynchronizingWithCentralEventArgs : RevitAPIEventArgs
    {
        internal DocumentSynchronizingWithCentralEventArgs(Document document) => Document = document;

        public Document Document { get; }
    }

    public class DocumentSynchronizedWithCentralEventArgs : RevitAPIEventArgs
    {
        internal DocumentSynchronizedWithCentralEventArgs(Document document, RevitAPIEventStatus status)
        {
            Document = document;
            Status = status;
        }

        public Document Document { get; }

        public RevitAPIEventStatus Status { get; }
    }

    public class DocumentReloadingLatestEventArgs : RevitAPIEventArgs
    {
        internal DocumentReloadingLatestEventArgs(Document document) => Document = document;

        public Document Document { get; }
    }

    public class DocumentReloadedLatestEventArgs : RevitAPIEventArgs
    {
        internal DocumentReloadedLatestEventArgs(Document document) => Document = document;

        public Document Document { get; }

        /// <summary>
        /// Always Succeeded in this stub, unlike Revit, where a reload can report failure or
        /// cancellation.
        /// </summary>
        public RevitAPIEventStatus Status => RevitAPIEventStatus.Succeeded;
    }

    public class DocumentWorksharingEnabledEventArgs : RevitAPIEventArgs
    {
        private readonly Document _document;

        internal DocumentWorksharingEnabledEventArgs(Document document) => _document = document;

        public Document GetDocument() => _document;
    }

    public class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor _accessor;

        internal FailuresProcessingEventArgs(FailuresAccessor accessor) => _accessor = accessor;

        internal FailureProcessingResult ProcessingResult { get; private set; } = FailureProcessingResult.Continue;

        public FailuresAccessor GetFailuresAccessor() => _accessor;

        public void SetProcessingResult(FailureProcessingResult result) => ProcessingResult = result;
    }
}
