// Stand-in of the Revit API for running the add-ins here: failures posted in a transaction and their handling at
// commit, and dynamic updaters run at commit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid) => Guid = guid;

        public Guid Guid { get; }

        public bool Equals(FailureDefinitionId other) => other is not null && other.Guid == Guid;

        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);

        public override int GetHashCode() => Guid.GetHashCode();

        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static class BuiltInFailures
    {
        public static class GeneralFailures
        {
            public static FailureDefinitionId DuplicateValue { get; } = new FailureDefinitionId(new Guid("5a1c5e1e-0000-4000-8000-000000000001"));
        }

        public static class EditingFailures
        {
            public static FailureDefinitionId OwnedByOther { get; } = new FailureDefinitionId(new Guid("5a1c5e1e-0000-4000-8000-000000000002"));
        }
    }

    /// <summary>A failure to post in a transaction (the model posts them through Document.PostFailure).</summary>
    public class FailureMessage
    {
        private readonly List<ElementId> _failing = new List<ElementId>();
        private readonly List<ElementId> _additional = new List<ElementId>();

        public FailureMessage(FailureDefinitionId id) => Id = id;

        internal FailureDefinitionId Id { get; }

        internal FailureSeverity Severity { get; set; } = FailureSeverity.Warning;

        internal string Description { get; set; } = string.Empty;

        internal IList<FailureResolutionType> Resolutions { get; } = new List<FailureResolutionType>();

        internal IReadOnlyList<ElementId> Failing => _failing;

        internal IReadOnlyList<ElementId> Additional => _additional;

        public FailureDefinitionId GetFailureDefinitionId() => Id;

        public FailureSeverity GetSeverity() => Severity;

        public string GetDescriptionText() => Description;

        public ICollection<ElementId> GetFailingElements() => _failing.ToList();

        public ICollection<ElementId> GetAdditionalElements() => _additional.ToList();

        public FailureMessage SetFailingElements(ICollection<ElementId> ids)
        {
            _failing.Clear();
            _failing.AddRange(ids);
            return this;
        }

        public FailureMessage SetAdditionalElements(ICollection<ElementId> ids)
        {
            _additional.Clear();
            _additional.AddRange(ids);
            return this;
        }

        /// <summary>Sets what the failure is (the model builds failures with it).</summary>
        public FailureMessage Describe(FailureSeverity severity, string description, params FailureResolutionType[] resolutions)
        {
            Severity = severity;
            Description = description;
            foreach (var r in resolutions)
                Resolutions.Add(r);
            return this;
        }
    }

    public class FailureMessageAccessor
    {
        private readonly FailureMessage _message;

        internal FailureMessageAccessor(FailureMessage message) => _message = message;

        internal FailureMessage Message => _message;

        internal FailureResolutionType? Resolution { get; private set; }

        public FailureDefinitionId GetFailureDefinitionId() => _message.Id;

        public FailureSeverity GetSeverity() => _message.Severity;

        public string GetDescriptionText() => _message.Description;

        public ICollection<ElementId> GetFailingElementIds() => _message.Failing.ToList();

        public ICollection<ElementId> GetAdditionalElementIds() => _message.Additional.ToList();

        public bool HasResolutions() => _message.Resolutions.Count > 0;

        public bool HasResolutionOfType(FailureResolutionType type) => _message.Resolutions.Contains(type);

        public string GetDefaultResolutionCaption() => _message.Resolutions.Count > 0 ? _message.Resolutions[0].ToString() : string.Empty;

        public FailureResolutionType GetCurrentResolutionType() => Resolution ?? (_message.Resolutions.Count > 0 ? _message.Resolutions[0] : default);

        public void SetCurrentResolutionType(FailureResolutionType resolutionType) => Resolution = resolutionType;
    }

    /// <summary>The failures of a committing transaction: warnings can be deleted, failures resolved.</summary>
    public class FailuresAccessor : IDisposable
    {
        private readonly Document _document;
        private readonly List<FailureMessageAccessor> _messages;

        public void Dispose()
        {
        }

        internal FailuresAccessor(Document document, IEnumerable<FailureMessage> messages)
        {
            _document = document;
            _messages = messages.Select(m => new FailureMessageAccessor(m)).ToList();
        }

        internal IReadOnlyList<FailureMessageAccessor> Messages => _messages;

        public Document GetDocument() => _document;

        public string GetTransactionName() => _document.TransactionNames.LastOrDefault() ?? string.Empty;

        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();

        public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity severity) => _messages.Where(m => m.GetSeverity() == severity).ToList();

        public FailureSeverity GetSeverity() => _messages.Count == 0 ? FailureSeverity.None : _messages.Max(m => m.GetSeverity());

        /// <summary>
        /// A failure that is not a warning is silently ignored in this stub, unlike Revit, which
        /// throws an ArgumentException.
        /// </summary>
        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.GetSeverity() == FailureSeverity.Warning)
                _messages.Remove(failure);
        }

        public void DeleteAllWarnings() => _messages.RemoveAll(m => m.GetSeverity() == FailureSeverity.Warning);

        /// <summary>Resolves the failure: deleting elements deletes its failing elements.</summary>
        public void ResolveFailure(FailureMessageAccessor failure)
        {
            // The resolution runs at once here and the failure leaves the list, whereas Revit
            // applies resolutions only after the preprocessor returns ProceedWithCommit and then
            // processes the failures again.
            if (failure.GetCurrentResolutionType() == FailureResolutionType.DeleteElements)
            {
                var ids = failure.GetFailingElementIds().Where(i => _document.GetElement(i) != null).ToList();
                if (ids.Count > 0)
                    _document.Delete(ids);
            }

            _messages.Remove(failure);
        }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor { get; private set; }

        internal bool ClearAfterRollback { get; private set; }

        internal bool ForcedModalHandling { get; private set; } = true;

        internal bool DelayedMiniWarnings { get; private set; }

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor)
        {
            Preprocessor = failuresPreprocessor;
            return this;
        }

        public FailureHandlingOptions SetClearAfterRollback(bool value)
        {
            ClearAfterRollback = value;
            return this;
        }

        public FailureHandlingOptions SetForcedModalHandling(bool value)
        {
            ForcedModalHandling = value;
            return this;
        }
    }

    internal static class FailureProcessing
    {
        /// <summary>At commit: the updaters run, then the posted failures go to the preprocessor and the
        /// application's handlers; an error left unresolved rolls the transaction back.</summary>
        public static FailureProcessingResult Process(Document document, Transaction transaction, FailureHandlingOptions options)
        {
            UpdaterRegistry.Run(document);
            if (document.PostedFailures.Count == 0)
                return FailureProcessingResult.Continue;
            var accessor = new FailuresAccessor(document, document.PostedFailures);
            document.PostedFailures.Clear();
            // ProceedWithCommit is handled here like Continue, so failures are never reprocessed,
            // unlike Revit.
            var result = options?.Preprocessor?.PreprocessFailures(accessor) ?? FailureProcessingResult.Continue;
            if (result == FailureProcessingResult.ProceedWithRollBack)
                return result;
            if (accessor.Messages.Count > 0)
            {
                var args = new FailuresProcessingEventArgs(accessor);
                document.Application.RaiseFailuresProcessing(args);
                if (args.ProcessingResult == FailureProcessingResult.ProceedWithRollBack)
                    return args.ProcessingResult;
            }

            if (accessor.Messages.Any(m => m.GetSeverity() >= FailureSeverity.Error))
                return FailureProcessingResult.ProceedWithRollBack;

            // the warnings that nobody deleted stay in the model
            document.Warnings.AddRange(accessor.Messages.Where(m => m.GetSeverity() == FailureSeverity.Warning).Select(m => m.Message));
            return FailureProcessingResult.Continue;
        }
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);

        UpdaterId GetUpdaterId();

        ChangePriority GetChangePriority();

        string GetUpdaterName();

        string GetAdditionalInformation();
    }

    public enum ChangePriority
    {
        Annotations,
        MEPSystems,
        Rebar,
        RoomsSpacesZones,
        Structure,
        Views,
    }

    public class UpdaterId : IEquatable<UpdaterId>
    {
        public UpdaterId(AddInId addInId, Guid guid)
        {
            AddInId = addInId;
            Guid = guid;
        }

        public AddInId AddInId { get; }

        public Guid Guid { get; }

        public bool Equals(UpdaterId other) => other is not null && other.Guid == Guid;

        public override bool Equals(object obj) => Equals(obj as UpdaterId);

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public class AddInId
    {
        public AddInId(Guid guid) => Guid = guid;

        public Guid Guid { get; }
    }

    public class UpdaterData
    {
        private readonly Document _document;
        private readonly List<ElementId> _added;
        private readonly List<ElementId> _modified;
        private readonly List<ElementId> _deleted;

        internal UpdaterData(Document document, IEnumerable<ElementId> added, IEnumerable<ElementId> modified, IEnumerable<ElementId> deleted)
        {
            _document = document;
            _added = added.ToList();
            _modified = modified.ToList();
            _deleted = deleted.ToList();
        }

        public Document GetDocument() => _document;

        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();

        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();

        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    }

    /// <summary>Registered updaters with their triggers; they run when a transaction commits, on the elements that
    /// the transaction added or changed and that pass their filters.</summary>
    public static class UpdaterRegistry
    {
        private static readonly List<(IUpdater Updater, List<(ElementFilter Filter, ChangeType Change)> Triggers)> Updaters =
            new List<(IUpdater, List<(ElementFilter, ChangeType)>)>();

        public static bool IsUpdaterRegistered(UpdaterId id) => Updaters.Any(u => u.Updater.GetUpdaterId().Equals(id));

        public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, false);

        /// <summary>
        /// The isOptional argument is ignored in this stub.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            if (IsUpdaterRegistered(updater.GetUpdaterId()))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is already registered.");
            Updaters.Add((updater, new List<(ElementFilter, ChangeType)>()));
        }

        /// <summary>
        /// The document is ignored, so the updater applies to every document, unlike Revit, which
        /// registers it for that document only.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, Document document, bool isOptional) => RegisterUpdater(updater, isOptional);

        /// <summary>
        /// An unregistered id makes First throw InvalidOperationException here, unlike Revit, which
        /// throws an ArgumentException.
        /// </summary>
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) =>
            Updaters.First(u => u.Updater.GetUpdaterId().Equals(id)).Triggers.Add((filter, change));

        /// <summary>
        /// The document is ignored, so the trigger applies in all documents, unlike Revit.
        /// </summary>
        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change) => AddTrigger(id, filter, change);

        internal static void Run(Document document)
        {
            var scope = document.OpenScopes.LastOrDefault();
            if (scope == null || Updaters.Count == 0)
                return;
            var changes = scope.Snapshot.ChangedElements(document);
            // Updaters run in registration order here, whereas Revit orders them by
            // ChangePriority.
            foreach (var (updater, triggers) in Updaters.ToList())
            {
                // A parameter trigger fires on any modification of a passing element, unlike
                // Revit, which fires it only when that parameter changes.
                bool Hit(ElementId id, string kind) =>
                    document.GetElement(id) is { } e && triggers.Any(t => t.Filter.PassesFilter(e) && (t.Change.Kind == "Any" || t.Change.Kind == kind || t.Change.Kind.StartsWith("Parameter:") && kind == "Geometry"));
                var added = changes.Added.Where(id => Hit(id, "Addition")).ToList();
                var modified = changes.Modified.Where(id => Hit(id, "Geometry")).ToList();
                if (added.Count > 0 || modified.Count > 0)
                    updater.Execute(new UpdaterData(document, added, modified, new ElementId[0]));
            }
        }
    }
}
