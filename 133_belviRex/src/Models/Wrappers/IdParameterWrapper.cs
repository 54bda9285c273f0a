using System;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;
using ModPlusAPI;
using belviRex.Enums;
using belviRex.Services;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Обертка для параметра "ID" элемента - нельзя использовать при чтении из элементов, но можно - если задать элемент принудительно (при формировании кэша рабочих наборов)
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class IdParameterWrapper : IParameter
    {
        /// <summary>
        /// The only state. Value and AsValueString both render this id as text, so reading is the
        /// only thing this wrapper supports.
        /// </summary>
        private ElementId _id;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdParameterWrapper"/> class.
        /// </summary>
        /// <param name="id"></param>
        public IdParameterWrapper(ElementId id) => _id = id;

        /// <inheritdoc />
        public string Name => "ID";

        /// <inheritdoc />
        public Guid Guid => Guid.Empty;

        /// <inheritdoc />
        public BuiltInParameter BuiltInParameter => BuiltInParameter.INVALID;

        /// <inheritdoc />
        public StorageType StorageType => StorageType.Integer;

        /// <inheritdoc />
        public bool HasValue => throw new NotSupportedException(Language.GetItem("err80"));

        /// <inheritdoc />
        public string Value => _id.ToString();

        /// <inheritdoc />
        public string AsValueString => Value;

        /// <inheritdoc />
        public int? GetIntegerValue()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public bool Set(string value)
        {
            // Every write path throws NotSupportedException with a localized message. HasValue
            // throws too, so callers must not write to this ID or ask whether it has a value.
            throw new NotSupportedException(Language.GetItem("err77"));
        }

        /// <inheritdoc />
        public bool Set(int value)
        {
            throw new NotSupportedException(Language.GetItem("err77"));
        }

        /// <inheritdoc />
        public ProcessResultType SetReference(string value, ReferenceCache cache)
        {
            throw new NotSupportedException(Language.GetItem("err77"));
        }
    }
}
