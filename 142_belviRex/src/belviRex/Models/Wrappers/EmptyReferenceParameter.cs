/*
 * Stands in for a parameter reached through a reference that points to no element. Every read
 * reports no value, an empty string or null, and every write throws with an error text built by
 * the supplied delegate.
 */
using System;
using System.Diagnostics;
using belviRex.Enums;
using Autodesk.Revit.DB;

namespace belviRex.Models.Wrappers
{
    internal class EmptyReferenceParameter : IParameter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _identifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Func<string> _writeErrorMessage;

        public EmptyReferenceParameter(string identifier, Func<string> writeErrorMessage)
        {
            _identifier = identifier;
            _writeErrorMessage = writeErrorMessage;
        }

        /// <summary>
        /// The delegate runs on each access, so the message is formatted only when a write is
        /// attempted.
        /// </summary>
        public string WriteErrorMessage => _writeErrorMessage();

        public string Name => _identifier;

        public Guid Guid => Guid.Empty;

        public BuiltInParameter BuiltInParameter => BuiltInParameter.INVALID;

        public StorageType StorageType => StorageType.None;

        public bool HasValue => false;

        public string Value => string.Empty;

        public string AsValueString => string.Empty;

        public int? GetIntegerValue() => default(int?);

        public bool Set(string value) => throw new Exception(WriteErrorMessage);

        public bool Set(int value) => throw new Exception(WriteErrorMessage);

        public ProcessResultType SetReference(string value, Services.ReferenceCache cache) => throw new Exception(WriteErrorMessage);
    }
}
