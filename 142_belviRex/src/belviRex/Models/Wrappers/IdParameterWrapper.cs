/*
 * Exposes an element id as a read-only IParameter named "ID". Its value is the id's string form,
 * its storage type reports Integer, and it has no Guid or built-in parameter. Reads work alongside
 * real parameters, but every setter and HasValue throw NotSupportedException, so callers must
 * neither write to it nor ask whether it has a value.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.DB;
using belviRex.Enums;
using ModPlusAPI;

namespace belviRex.Models.Wrappers
{
    /// <summary>Revit parameter wrapper</summary>
    internal class IdParameterWrapper : IParameter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ElementId _id;

        /// <summary>Init new instance of <see cref="IdParameterWrapper" /></summary>
        /// <param name="id"></param>
        public IdParameterWrapper(ElementId id)
        {
            _id = id;
        }

        public string Name => "ID";

        public Guid Guid => Guid.Empty;

        public BuiltInParameter BuiltInParameter => BuiltInParameter.INVALID;

        public StorageType StorageType => StorageType.Integer;

        public bool HasValue => throw new NotSupportedException(Language.GetItem("err80"));

        public string Value => _id.ToString();

        public string AsValueString => Value;

        public int? GetIntegerValue()
        {
            // Unlike the setters and HasValue, this throws without a localized message.
            throw new NotSupportedException();
        }

        public bool Set(string value)
        {
            throw new NotSupportedException(Language.GetItem("err77"));
        }

        public bool Set(int value)
        {
            throw new NotSupportedException(Language.GetItem("err77"));
        }

        public ProcessResultType SetReference(string value)
        {
            throw new NotSupportedException(Language.GetItem("err77"));
        }
    }
}
