/*
 * Wraps a Revit element for the plugin's lists. Identity, names, category, location and the
 * editing user are captured once at construction, while parameters are resolved lazily on demand.
 * The live Element is fetched again from Document by Id whenever the cached object is no longer
 * valid. GetParameter handles the ID keywords and 'head|rest' references by wrapping the related
 * element and recursing, then falls back to cached instance and type parameter collections. A
 * static generation counter, bumped by NotifyTypeChanged, lets a wrapper notice in
 * RefreshParametersIfTypeChanged that its type may have changed and drop those caches. Equality
 * and hashing rest only on SpecialId.
 */
using belviRex.Models.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Enums;
using belviRex.Services;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using ElementType = Autodesk.Revit.DB.ElementType;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using ModPlusAPI.Mvvm;
using ModPlusAPI;
using RenbeRia;
using RenbeRia.Utils;
using BuiltInCategory = Autodesk.Revit.DB.BuiltInCategory;
using BuiltInParameter = Autodesk.Revit.DB.BuiltInParameter;

namespace belviRex.Models.Wrappers
{
    internal class ElementWrapperLight : ObservableObject, IEquatable<ElementWrapperLight>
    {
        /// <summary>
        /// Last TypeChangeGeneration this wrapper compared against. It starts at the value current
        /// at construction, so only later NotifyTypeChanged calls lead to a type check.
        /// </summary>
        private int _checkedTypeChangeGeneration;
        private ParameterCollection _instanceParameters;
        private ParameterCollection _typeParameters;
        private ElementId _typeId;
        /// <summary>
        /// Fixed at construction from SpecialId, or 0 when that is null, so the hash stays stable
        /// while the wrapper sits in hashed collections; Equals compares the same SpecialId.
        /// </summary>
        private readonly int _hashCode;
        private bool _isVisibleInUserInterface = true;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Element _element;

        public static int TypeChangeGeneration { get; private set; }
        public ElementWrapperLight(Element element)
        {
            _element = element;
            Id = element.Id;
            IdString = element.Id.ToString();
            SpecialId = Utils.GetSpecialId(element);

            _hashCode = SpecialId?.GetHashCode() ?? 0;

            Name = element.Name;
            Document = element.Document;
            IsFamilyInstance = element is FamilyInstance;
            IsPart = element is Part;
            IsSpatialElement = element is SpatialElement;
            OwnerViewId = element.OwnerViewId;

            // Elements without a category keep HasCategory false and a null CategoryId, and
            // CategoryAndName falls back to the bare name.
            if (element.Category is Category elementCategory)
            {
                HasCategory = true;
                CategoryId = elementCategory.Id;
                CategoryAndName = elementCategory.Name + ": " + Name;
            }
            else
            {
                CategoryAndName = Name;
            }
            
            // Must be set before BuildFullName, which reads _typeId; an element without a type
            // yields InvalidElementId, and FullName then becomes CategoryAndName.
            _typeId = element.GetTypeId() ?? ElementId.InvalidElementId;
            _checkedTypeChangeGeneration = TypeChangeGeneration;
            FullName = BuildFullName();

            WriteBackDataItems = new List<WriteBackData>();

            // Reading Location can throw for some elements. Any failure is swallowed so the
            // wrapper is still built, leaving both LocationPoint and LocationCurve null; at most
            // one of the two is ever set.
            try
            {
                if (element.Location is LocationPoint locationPoint)
                    LocationPoint = locationPoint.Point;
                else if (element.Location is LocationCurve locationCurve)
                    LocationCurve = locationCurve.Curve;
            }
            catch
            {
                // ignore
            }

            // EditedBy stays null when the parameter is missing or empty or names the current
            // Revit user, so a non-null value always names someone else.
            var editedBy = element.get_Parameter(BuiltInParameter.EDITED_BY)?.AsString();
            if (!string.IsNullOrEmpty(editedBy) && editedBy != Command.RevitUsername)
                EditedBy = editedBy;
        }

        public ElementId Id { get; }

        /* Строковый идентификатор */
        public string IdString { get; }

        public string SpecialId { get; }

        public string Name { get; }

        public string FullName { get; private set; }

        public string CategoryAndName { get; }

        public bool HasCategory { get; }

        public bool IsFamilyInstance { get; }

        public bool IsPart { get; }

        public bool IsSpatialElement { get; }

        public ElementId OwnerViewId { get; }

        public ElementId CategoryId { get; }

        public Element Element
        {
            get
            {
                // The element is looked up again by Id when the cached object is null or reports
                // IsValidObject false; GetElement returns null if the id no longer exists in
                // Document.
                if (_element is not { IsValidObject: true })
                {
                    _element = Document.GetElement(Id);
                }

                return _element;
            }
        }

        public Document Document { get; }

        public string EditedBy { get; }

        public List<WriteBackData> WriteBackDataItems { get; }

        public XYZ LocationPoint { get; }

        public Curve LocationCurve { get; }

        public bool IsVisibleInUserInterface
        {
            get => _isVisibleInUserInterface;
            set
            {
                // Raises PropertyChanged only on an actual change, so repeated assignments of the
                // same value don't refresh bound views.
                if (_isVisibleInUserInterface == value)
                    return;

                _isVisibleInUserInterface = value;
                OnPropertyChanged(nameof(IsVisibleInUserInterface));
            }
        }

        public bool Is<T>()
        {
            var element = Element;
            return element is T;
        }

        public bool Is<T>(BuiltInCategory builtInCategory)
        {
            var element = Element;
            return element is T && Is(builtInCategory);
        }

        public bool Is(BuiltInCategory builtInCategory)
        {
            // HasCategory is checked first, so elements without a category answer false without
            // querying the live element.
            return HasCategory && Element.Is(builtInCategory);
        }

        public bool Is(ElementId elementId)
        {
            // Compares by value through ElementId equality; a null id answers false.
            return elementId != null && Equals(elementId, Id);
        }

        public bool Is(Element element)
        {
            return element != null && Is(element.Id);
        }

        public bool IsAnyOf(IEnumerable<BuiltInCategory> categories)
        {
            return Element.IsAnyOf(categories);
        }

        public bool IsMirrored()
        {
            var element = Element;
            return element is FamilyInstance fi && fi.Mirrored;
        }

        public string GetParameterValue(string parameterIdentifier, bool asValueString)
            => GetParameter(parameterIdentifier).ReadValue(asValueString);
        
        /// <summary>
        /// Overridable so derived wrappers can decide how elements reached through references are
        /// wrapped; each dereference in GetParameter creates a new wrapper this way.
        /// </summary>
        internal virtual ElementWrapper WrapRelated(Element element) => new(element);

        /// <summary>
        /// Identifiers are resolved in this order: the keywords ID and TypeID in any case, then
        /// 'head|rest' references, then a plain name looked up in the instance and type parameters.
        /// An identifier ending in '|' is looked up as a plain name.
        /// </summary>
        public IParameter GetParameter(string parameterIdentifier)
        {
            if (parameterIdentifier.Equals("ID", StringComparison.InvariantCultureIgnoreCase))
                return new IdParameterWrapper(Id);
            if (parameterIdentifier.Equals("TypeID", StringComparison.InvariantCultureIgnoreCase))
                return new IdParameterWrapper(_typeId);
            
            if (parameterIdentifier.Contains("|") &&
                !parameterIdentifier.EndsWith("|"))
            {
                // Splits at the first '|', so the rest may itself contain '|'. 'A|B|C' reads A
                // here and passes 'B|C' to the referenced element's own GetParameter, one level
                // per hop.
                var index = parameterIdentifier.IndexOf('|');
                var parameterId1 = parameterIdentifier.Substring(0, index);

                var dereferenceMode = parameterIdentifier.Substring(index + 1);

                switch (parameterId1.ToUpper())
                {
                    case "TOROOM":
                    case "FROMROOM":
                        var element = Element;
                        // Room references apply only to door and window family instances; anything
                        // else throws.
                        if (element is not FamilyInstance fi ||
                            !fi.IsAnyOf(new[] { BuiltInCategory.OST_Windows, BuiltInCategory.OST_Doors }))
                        {
                            throw new Exception(Language.GetItem("err64"));
                        }

                        var toRoom = parameterId1.ToUpper() == "TOROOM";
                        // The room is looked up first in the phase the instance was created in. If
                        // that phase doesn't resolve or gives no room, the phase-less
                        // ToRoom/FromRoom property is used.
                        var room = Document.GetElement(fi.CreatedPhaseId) is Phase phase
                            ? toRoom ? fi.get_ToRoom(phase) : fi.get_FromRoom(phase)
                            : null;
                        if (room is null)
                            room = toRoom ? fi.ToRoom : fi.FromRoom;
                        
                        // A missing room doesn't throw on read. The EmptyReferenceParameter reads
                        // as empty, and its error text is formatted only when something tries to
                        // write through it.
                        return room is not null
                            ? WrapRelated(room).GetParameter(dereferenceMode)
                            : new EmptyReferenceParameter(
                                parameterIdentifier, 
                                () => string.Format(Language.GetItem("err128"), IdString, parameterId1));
                    default:
                        // 'X|t' reads X from the type parameters only, skipping any instance
                        // parameter of the same name.
                        if (dereferenceMode == "t")
                            return GetParameterFromCollections(parameterId1, true);
                        var parameter0 = GetParameterFromCollections(parameterId1);
                        if (parameter0 is null)
                            return null;
                        // Dereferencing needs ElementId storage. For example, 'Host|Mark' reads
                        // Host, fetches the element it points to and returns that element's Mark.
                        // Any other storage type throws, and a reference to no element yields an
                        // EmptyReferenceParameter.
                        if (parameter0 is ParameterWrapper { StorageType: StorageType.ElementId } embeddedParameter)
                        {
                            var referencedElement = embeddedParameter.GetReferencedElement();
                            return referencedElement is not null
                                ? WrapRelated(referencedElement).GetParameter(dereferenceMode)
                                : new EmptyReferenceParameter(
                                    parameterIdentifier,
                                    () => string.Format(Language.GetItem("err75"), parameterId1));
                        }
                        else
                        {
                            throw new Exception(string.Format(Language.GetItem("err52"), parameterId1));
                        }
                }
            }

            return GetParameterFromCollections(parameterIdentifier);
        }
        
        /// <summary>
        /// Only bumps the shared counter; a wrapper reacts when RefreshParametersIfTypeChanged is
        /// next called on it.
        /// </summary>
        public static void NotifyTypeChanged() => TypeChangeGeneration++;

        public void RefreshParametersIfTypeChanged()
        {
            if (_checkedTypeChangeGeneration == TypeChangeGeneration)
                return;

            // The generation is recorded before the element check, so a wrapper whose element is
            // gone won't check again until the next NotifyTypeChanged.
            _checkedTypeChangeGeneration = TypeChangeGeneration;

            var element = Element;
            if (element is null)
                return;

            var newTypeId = element.GetTypeId() ?? ElementId.InvalidElementId;
            
            if (Equals(newTypeId, _typeId))
                return;

            // Both parameter caches are dropped so the next lookup rebuilds them against the new
            // type. FullName is rebuilt and announced because it includes the family name.
            _typeId = newTypeId;
            _typeParameters = null;
            _instanceParameters = null;
            FullName = BuildFullName();
            OnPropertyChanged(nameof(FullName));
        }

        private string BuildFullName()
        {
            // Gives 'FamilyName. Name' when the type id resolves to an ElementType: family 'Door'
            // with name '900x2100' gives 'Door. 900x2100'. Otherwise it gives CategoryAndName.
            return _typeId == ElementId.InvalidElementId || Document.GetElement(_typeId) is not ElementType type
                ? CategoryAndName
                : type.FamilyName + ". " + Name;
        }

        private ParameterCollection InstanceParameters => _instanceParameters ??= new ParameterCollection(Element.Parameters.OfType<Parameter>());
        /// <summary>
        /// An element without a type, or whose type id doesn't resolve to an ElementType, gets an
        /// empty collection, so type lookups find nothing instead of failing.
        /// </summary>
        private ParameterCollection TypeParameters => _typeParameters ??= _typeId == ElementId.InvalidElementId || Document.GetElement(_typeId) is not ElementType type
            ? new ParameterCollection(Enumerable.Empty<Parameter>())
            : new ParameterCollection(type.Parameters.OfType<Parameter>());

        private IParameter GetParameterFromCollections(string parameterIdentifier, bool onlyFromType = false)
        {
            if (!onlyFromType)
            {
                var parameter = InstanceParameters[parameterIdentifier];
                if (parameter is not null)
                {
                    // On a non-type element, a hit on either type-name built-in is redirected to
                    // the type's parameter with the same identifier, which may be null if the type
                    // has none.
                    if (Element is not ElementType &&
                        parameter.BuiltInParameter is BuiltInParameter.SYMBOL_NAME_PARAM or BuiltInParameter.ALL_MODEL_TYPE_NAME)
                        return TypeParameters[parameterIdentifier];
                    return parameter;
                }
            }

            // Reached when onlyFromType is set or when the instance has no parameter with this
            // identifier.
            return TypeParameters[parameterIdentifier];
        }

        public bool Equals(ElementWrapperLight other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other is null)
                return false;
            // Wrappers of different runtime types are never equal, even when they wrap the same
            // element.
            if (GetType() != other.GetType())
                return false;

            // Two wrappers whose SpecialId is null compare equal, which matches their shared hash
            // of 0.
            return string.Equals(SpecialId, other.SpecialId, StringComparison.Ordinal);
        }

        public override bool Equals(object y) => Equals(y as ElementWrapperLight);

        public override int GetHashCode() => _hashCode;
    }
}
