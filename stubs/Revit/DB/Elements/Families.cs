// Stand-in of the Revit API for running the add-ins here: families, family types (symbols) and family instances,
// and the family manager of a family document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class Family : Element
    {
        public Category FamilyCategory { get; set; }

        public bool IsEditable { get; set; } = true;

        public bool IsInPlace { get; set; }

        public FamilyPlacementType FamilyPlacementType { get; set; } = FamilyPlacementType.OneLevelBasedHosted;

        public StructuralMaterialType StructuralMaterialType { get; set; }

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.AllElements().OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id));

        /// <summary>The types that a family-type parameter of the family can take: the loaded types of its category.</summary>
        public ISet<ElementId> GetFamilyTypeParameterValues(ElementId parameterId) =>
            new HashSet<ElementId>(Document.AllElements().OfType<FamilySymbol>().Select(s => s.Id));
    }

    public abstract class InsertableObject : ElementType
    {
    }

    public class FamilySymbol : InsertableObject
    {
        public ElementId FamilyId { get; set; } = ElementId.InvalidElementId;

        public Family Family => Document?.GetElement(FamilyId) as Family;

        public override string FamilyName
        {
            get => Family?.Name ?? base.FamilyName;
            set => base.FamilyName = value;
        }

        public bool IsActive { get; private set; } = true;

        public void Activate() => IsActive = true;

        /// <summary>The symbol's geometry (set by the model) that its instances show through a transform.</summary>
        public ElementId GetSymbolGeometryId() => Id;
    }

    public abstract class Instance : Element
    {
        /// <summary>The transform from the symbol's coordinates to the model's.</summary>
        public virtual Transform GetTransform()
        {
            switch (Location)
            {
                case LocationPoint lp:
                    var t = Transform.CreateRotation(XYZ.BasisZ, lp.Rotation);
                    t.Origin = lp.Point;
                    return t;
                case LocationCurve lc when lc.Curve.IsBound:
                    var x = (lc.Curve.GetEndPoint(1) - lc.Curve.GetEndPoint(0)).Normalize();
                    var z = Math.Abs(x.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ;
                    var tr = Transform.Identity;
                    tr.Origin = lc.Curve.GetEndPoint(0);
                    tr.BasisX = x;
                    tr.BasisY = z.CrossProduct(x).Normalize();
                    tr.BasisZ = x.CrossProduct(tr.BasisY);
                    return tr;
                default:
                    return Transform.Identity;
            }
        }

        /// <summary>
        /// In this stub the total transform is always the same as GetTransform, whereas in Revit it
        /// can also include a true north transform, as for import instances.
        /// </summary>
        public Transform GetTotalTransform() => GetTransform();
    }

    public class FamilyInstance : Instance
    {
        private bool _facingFlipped;
        private bool _handFlipped;

        public FamilySymbol Symbol
        {
            get => Document?.GetElement(GetTypeId()) as FamilySymbol;
            set => ChangeTypeId(value?.Id ?? ElementId.InvalidElementId);
        }

        internal override BuiltInCategory DefaultCategory => Symbol?.Category?.BuiltInCategory ?? BuiltInCategory.INVALID;

        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public Element Host => Document?.GetElement(HostId);

        public Reference HostFace { get; set; }

        public StructuralType StructuralType { get; set; } = StructuralType.NonStructural;

        public XYZ FacingOrientation => GetTransform().OfVector(_facingFlipped ? XYZ.BasisY.Negate() : XYZ.BasisY);

        public XYZ HandOrientation => GetTransform().OfVector(_handFlipped ? XYZ.BasisX.Negate() : XYZ.BasisX);

        public bool FacingFlipped => _facingFlipped;

        public bool HandFlipped => _handFlipped;

        public bool CanFlipFacing { get; set; } = true;

        public bool CanFlipHand { get; set; } = true;

        /// <summary>The instance shows mirrored: it is flipped one way only.</summary>
        public bool Mirrored => _facingFlipped != _handFlipped;

        public bool CanSplit { get; set; }

        public bool IsSlantedColumn { get; set; }

        /// <summary>Splits a curve-driven instance at the normalized parameter: this one keeps the first part, a copy
        /// the rest; returns the copy's id.</summary>
        public ElementId Split(double param)
        {
            if (!(Location is LocationCurve lc) || param <= 0 || param >= 1)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The instance can't be split there.");
            var at = lc.Curve.Evaluate(param, true);
            var start = lc.Curve.GetEndPoint(0);
            var end = lc.Curve.GetEndPoint(1);
            var copy = (FamilyInstance)Document.CopyOf(this);
            lc.Curve = Line.CreateBound(start, at);
            copy.Location = new LocationCurve(Line.CreateBound(at, end)) { Owner = copy };
            return copy.Id;
        }

        public bool flipFacing()
        {
            if (!CanFlipFacing)
                return false;
            _facingFlipped = !_facingFlipped;
            return true;
        }

        public bool flipHand()
        {
            if (!CanFlipHand)
                return false;
            _handFlipped = !_handFlipped;
            return true;
        }

        private MEPModel _mepModel;

        /// <summary>The MEP part of the instance (connectors), where the model gives one; its connectors are the instance's.</summary>
        public MEPModel MEPModel
        {
            get => _mepModel;
            set
            {
                _mepModel = value;
                value?.Attach(this);
            }
        }

        public ElementId SuperComponentId { get; set; } = ElementId.InvalidElementId;

        internal override void OnCopied() => MEPModel = MEPModel?.CopyFor(this);

        public Element SuperComponent => Document?.GetElement(SuperComponentId);

        public ICollection<ElementId> GetSubComponentIds() =>
            Document.AllElements().OfType<FamilyInstance>().Where(f => f.SuperComponentId == Id).Select(f => f.Id).ToList();

        public ElementId FromRoomId { get; set; } = ElementId.InvalidElementId;

        public ElementId ToRoomId { get; set; } = ElementId.InvalidElementId;

        public Room FromRoom => Document?.GetElement(FromRoomId) as Room;

        public Room ToRoom => Document?.GetElement(ToRoomId) as Room;

        /// <summary>
        /// The phase argument is ignored in this stub, so this always gives the same room as
        /// FromRoom; Revit resolves the room in the given phase.
        /// </summary>
        public Room get_FromRoom(Phase phase) => FromRoom;

        public Room get_ToRoom(Phase phase) => ToRoom;

        /// <summary>The room that holds the instance's point.</summary>
        public Room Room => SpatialPoint() is { } p ? Document.GetRoomAtPoint(p) : null;

        public Room get_Room(Phase phase) => Room;

        public Mechanical.Space Space => SpatialPoint() is { } p ? Document.GetSpaceAtPoint(p) : null;

        /// <summary>
        /// In this stub any point-located instance counts as having a calculation point, and that
        /// point is its location point, or the middle of its curve; in Revit it depends on the
        /// family's own calculation point.
        /// </summary>
        public bool HasSpatialElementCalculationPoint => Location is LocationPoint;

        public XYZ GetSpatialElementCalculationPoint() => SpatialPoint();

        private XYZ SpatialPoint() => (Location as LocationPoint)?.Point ?? (Location as LocationCurve)?.Curve.Evaluate(0.5, true);

        public bool HasSweptProfile() => Location is LocationCurve;

        public SweptProfile GetSweptProfile() => new SweptProfile((Location as LocationCurve)?.Curve);

        internal Dictionary<FamilyInstanceReferenceType, List<Reference>> NamedReferences = new Dictionary<FamilyInstanceReferenceType, List<Reference>>();

        public IList<Reference> GetReferences(FamilyInstanceReferenceType referenceType) =>
            NamedReferences.TryGetValue(referenceType, out var list) ? list.ToList() : new List<Reference>();

        /// <summary>Adds a named reference of the family's geometry (the model is built with it).</summary>
        public Reference AddReference(FamilyInstanceReferenceType referenceType)
        {
            if (!NamedReferences.TryGetValue(referenceType, out var list))
                NamedReferences[referenceType] = list = new List<Reference>();
            var reference = new Reference(this);
            list.Add(reference);
            return reference;
        }

    }

    public class SweptProfile
    {
        private readonly Curve _drivingCurve;

        internal SweptProfile(Curve drivingCurve) => _drivingCurve = drivingCurve;

        public Curve GetDrivingCurve() => _drivingCurve;
    }

    public class AnnotationSymbol : FamilyInstance
    {
    }

    public class NestedFamilyTypeReference : Element
    {
        public string FamilyName { get; set; } = string.Empty;

        public string TypeName { get; set; } = string.Empty;
    }

    /// <summary>The types and parameters of a family document.</summary>
    public class FamilyManager : IOwnedState
    {
        private readonly Document _document;
        internal List<FamilyParameter> ParameterList = new List<FamilyParameter>();
        internal List<FamilyType> TypeList = new List<FamilyType>();
        private FamilyType _currentType;

        internal FamilyManager(Document document) => _document = document;

        public FamilyParameterSet Parameters => new FamilyParameterSet(ParameterList);

        public FamilyTypeSet Types => new FamilyTypeSet(TypeList);

        public FamilyType CurrentType
        {
            get => _currentType ?? TypeList.FirstOrDefault();
            set => _currentType = value;
        }

        public IList<FamilyParameter> GetParameters() => ParameterList.ToList();

        public FamilyParameter get_Parameter(string name) => ParameterList.FirstOrDefault(p => p.Definition.Name == name);

        public FamilyParameter get_Parameter(BuiltInParameter builtInParameter) =>
            ParameterList.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == builtInParameter);

        public FamilyParameter get_Parameter(Guid guid) => ParameterList.FirstOrDefault(p => p.GUID == guid);

        public FamilyParameter get_Parameter(Definition definition) => ParameterList.FirstOrDefault(p => p.Definition.Name == definition.Name);

        public FamilyType NewType(string typeName)
        {
            if (TypeList.Any(t => t.Name == typeName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type name is already in use.");
            var type = new FamilyType(typeName);
            if (CurrentType != null)
                type.CopyValuesFrom(CurrentType);
            TypeList.Add(type);
            _currentType = type;
            return type;
        }

        /// <summary>
        /// Unlike Revit, which throws when the new name is already used by another type, this stub
        /// renames without checking for duplicates.
        /// </summary>
        public void RenameCurrentType(string typeName) => CurrentType.Name = typeName;

        public void DeleteCurrentType()
        {
            TypeList.Remove(CurrentType);
            _currentType = TypeList.FirstOrDefault();
        }

        public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance) =>
            Add(new InternalDefinition(parameterName, specTypeId), groupTypeId, isInstance);

        public FamilyParameter AddParameter(ExternalDefinition familyDefinition, ForgeTypeId groupTypeId, bool isInstance) =>
            Add(familyDefinition, groupTypeId, isInstance);

        public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, Category familyCategory, bool isInstance) =>
            Add(new InternalDefinition(parameterName, Category.GetBuiltInCategoryTypeId(familyCategory.BuiltInCategory)), groupTypeId, isInstance);

        private FamilyParameter Add(Definition definition, ForgeTypeId groupTypeId, bool isInstance)
        {
            if (ParameterList.Any(p => p.Definition.Name == definition.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter name is already in use.");
            definition.SetGroupTypeId(groupTypeId);
            var parameter = new FamilyParameter(this, definition, isInstance, _document.NextId());
            ParameterList.Add(parameter);
            return parameter;
        }

        public void RemoveParameter(FamilyParameter familyParameter)
        {
            ParameterList.Remove(familyParameter);
            foreach (var t in TypeList)
                t.Values.Remove(familyParameter.Id.Value);
        }

        /// <summary>
        /// Unlike Revit, which rejects a name already used by another family parameter, this stub
        /// renames without checking.
        /// </summary>
        public void RenameParameter(FamilyParameter familyParameter, string name) => familyParameter.Definition.Name = name;

        public FamilyParameter ReplaceParameter(FamilyParameter currentParameter, ExternalDefinition familyDefinition, ForgeTypeId groupTypeId, bool isInstance)
        {
            var index = ParameterList.IndexOf(currentParameter);
            var parameter = new FamilyParameter(this, familyDefinition, isInstance, currentParameter.Id) { Formula = currentParameter.Formula };
            familyDefinition.SetGroupTypeId(groupTypeId);
            ParameterList[index] = parameter;
            return parameter;
        }

        public FamilyParameter ReplaceParameter(FamilyParameter currentParameter, string parameterName, ForgeTypeId groupTypeId, bool isInstance)
        {
            var index = ParameterList.IndexOf(currentParameter);
            var definition = new InternalDefinition(parameterName, currentParameter.Definition.GetDataType());
            definition.SetGroupTypeId(groupTypeId);
            var parameter = new FamilyParameter(this, definition, isInstance, currentParameter.Id) { Formula = currentParameter.Formula };
            ParameterList[index] = parameter;
            return parameter;
        }

        internal Dictionary<long, ElementId> Associations = new Dictionary<long, ElementId>();

        /// <summary>The family parameter the element parameter is associated with.</summary>
        public FamilyParameter GetAssociatedFamilyParameter(Parameter elementParameter) =>
            elementParameter != null && Associations.TryGetValue(elementParameter.Id.Value, out var id) ? ParameterList.FirstOrDefault(p => p.Id == id) : null;

        public bool IsParameterLocked(FamilyParameter familyParameter) => familyParameter.IsLocked;

        public void SetParameterLocked(FamilyParameter familyParameter, bool locked) => familyParameter.IsLocked = locked;

        public void SetDescription(FamilyParameter familyParameter, string description) => familyParameter.Description = description;

        public void MakeReporting(FamilyParameter familyParameter) => familyParameter.IsReporting = true;

        public void ReorderParameters(IList<FamilyParameter> parameters)
        {
            if (parameters.Count != ParameterList.Count || parameters.Any(p => !ParameterList.Contains(p)))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameters must be the family's parameters.");
            ParameterList = parameters.ToList();
        }

        public void MakeInstance(FamilyParameter familyParameter) => familyParameter.IsInstance = true;

        public void MakeType(FamilyParameter familyParameter) => familyParameter.IsInstance = false;

        /// <summary>
        /// The formula is stored as given: this stub never parses or validates it, while Revit
        /// throws for an invalid formula.
        /// </summary>
        public void SetFormula(FamilyParameter familyParameter, string formula) => familyParameter.Formula = formula;

        /// <summary>
        /// Always true in this stub, while Revit reports only some parameters as lockable.
        /// </summary>
        public bool IsParameterLockable(FamilyParameter familyParameter) => true;

        public void Set(FamilyParameter familyParameter, string value) => SetValue(familyParameter, value);

        public void Set(FamilyParameter familyParameter, double value) => SetValue(familyParameter, value);

        public void Set(FamilyParameter familyParameter, int value) => SetValue(familyParameter, value);

        public void Set(FamilyParameter familyParameter, ElementId value) => SetValue(familyParameter, value);

        /// <summary>
        /// No check that the value's type matches the parameter's storage type, which Revit
        /// enforces by throwing; with no current type the value is silently dropped.
        /// </summary>
        private void SetValue(FamilyParameter familyParameter, object value)
        {
            if (CurrentType != null)
                CurrentType.Values[familyParameter.Id.Value] = value;
        }

        /// <summary>
        /// Text that does not parse, and parameters stored as ElementId, are silently ignored in
        /// this stub; numbers are read with plain double parsing and metric units rather than the
        /// document's unit formatting.
        /// </summary>
        public void SetValueString(FamilyParameter familyParameter, string value)
        {
            switch (familyParameter.StorageType)
            {
                case StorageType.Double when double.TryParse(value, out var d):
                    Set(familyParameter, UnitUtils.ConvertToInternalUnits(d, familyParameter.GetUnitTypeId()));
                    break;
                case StorageType.Integer when int.TryParse(value, out var i):
                    Set(familyParameter, i);
                    break;
                case StorageType.String:
                    Set(familyParameter, value);
                    break;
            }
        }
    }

    public class FamilyParameter
    {
        private readonly FamilyManager _manager;

        internal FamilyParameter(FamilyManager manager, Definition definition, bool isInstance, ElementId id)
        {
            _manager = manager;
            Definition = definition;
            IsInstance = isInstance;
            Id = id;
        }

        public Definition Definition { get; }

        public ElementId Id { get; }

        public bool IsInstance { get; internal set; }

        public bool IsLocked { get; internal set; }

        public bool IsReporting { get; internal set; }

        public string Description { get; internal set; } = string.Empty;

        public bool IsShared => GUID != Guid.Empty;

        public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? Guid.Empty;

        /// <summary>
        /// Fixed values in this stub: no family parameter is ever read-only or unmodifiable, unlike
        /// built-in parameters in Revit.
        /// </summary>
        public bool IsReadOnly => false;

        public bool UserModifiable => true;

        public bool IsDeterminedByFormula => !string.IsNullOrEmpty(Formula);

        public bool CanAssignFormula => StorageType != StorageType.ElementId || Definition.GetDataType().TypeId.StartsWith("category:");

        public string Formula { get; internal set; }

        public StorageType StorageType
        {
            get
            {
                var spec = Definition.GetDataType();
                if (spec == SpecTypeId.String.Text || spec == SpecTypeId.String.MultilineText || spec == SpecTypeId.String.Url)
                    return StorageType.String;
                if (spec == SpecTypeId.Int.Integer || spec == SpecTypeId.Boolean.YesNo || spec == SpecTypeId.Int.NumberOfPoles)
                    return StorageType.Integer;
                if (spec.TypeId.StartsWith("category:") || spec.TypeId.StartsWith("spec:reference"))
                    return StorageType.ElementId;
                return StorageType.Double;
            }
        }

        public ForgeTypeId GetUnitTypeId() => new Units(UnitSystem.Metric).GetFormatOptions(Definition.GetDataType()).GetUnitTypeId();
    }

    public class FamilyParameterSet : System.Collections.Generic.IEnumerable<FamilyParameter>
    {
        private readonly List<FamilyParameter> _items;

        internal FamilyParameterSet(IEnumerable<FamilyParameter> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public System.Collections.Generic.IEnumerator<FamilyParameter> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FamilyType : IOwnedState
    {
        internal Dictionary<long, object> Values = new Dictionary<long, object>();

        internal FamilyType(string name) => Name = name;

        public string Name { get; internal set; }

        internal void CopyValuesFrom(FamilyType other) => Values = new Dictionary<long, object>(other.Values);

        public bool HasValue(FamilyParameter familyParameter) => Values.ContainsKey(familyParameter.Id.Value);

        public string AsString(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter.Id.Value, out var v) ? v as string : null;

        public double? AsDouble(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter.Id.Value, out var v) && v is double d ? d : null;

        public int? AsInteger(FamilyParameter familyParameter) => Values.TryGetValue(familyParameter.Id.Value, out var v) && v is int i ? i : null;

        public ElementId AsElementId(FamilyParameter familyParameter) =>
            Values.TryGetValue(familyParameter.Id.Value, out var v) ? v as ElementId : null;

        public string AsValueString(FamilyParameter familyParameter) =>
            Values.TryGetValue(familyParameter.Id.Value, out var v)
                ? v is double d ? Math.Round(UnitUtils.ConvertFromInternalUnits(d, familyParameter.GetUnitTypeId()), 3).ToString() : v?.ToString()
                : null;
    }

    public class FamilyTypeSet : System.Collections.Generic.IEnumerable<FamilyType>
    {
        private readonly List<FamilyType> _items;

        internal FamilyTypeSet(IEnumerable<FamilyType> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public System.Collections.Generic.IEnumerator<FamilyType> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FamilySizeTableManager
    {
        private readonly Dictionary<string, string> _tables = new Dictionary<string, string>();

        private static readonly Dictionary<Document, FamilySizeTableManager> Managers = new Dictionary<Document, FamilySizeTableManager>();

        public IList<string> GetAllSizeTableNames() => _tables.Keys.ToList();

        /// <summary>
        /// This stub keeps the imported file's raw text and writes it back unchanged, with no CSV
        /// parsing or validation as Revit performs.
        /// </summary>
        public bool ExportSizeTable(string tableName, string filePath)
        {
            if (!_tables.TryGetValue(tableName, out var text))
                return false;
            System.IO.File.WriteAllText(filePath, text);
            return true;
        }

        public bool ImportSizeTable(Document document, string filePath, FamilySizeTableErrorInfo errorInfo)
        {
            if (!System.IO.File.Exists(filePath))
            {
                errorInfo.FamilySizeTableErrorType = FamilySizeTableErrorType.CannotOpenFile;
                return false;
            }

            _tables[System.IO.Path.GetFileNameWithoutExtension(filePath)] = System.IO.File.ReadAllText(filePath);
            return true;
        }

        /// <summary>
        /// The familyId is ignored in this stub: there is one manager per document, shared by all
        /// its families.
        /// </summary>
        public static FamilySizeTableManager GetFamilySizeTableManager(Document document, ElementId familyId) =>
            Managers.TryGetValue(document, out var m) ? m : null;

        public static bool CreateFamilySizeTableManager(Document document, ElementId familyId)
        {
            if (!Managers.ContainsKey(document))
                Managers[document] = new FamilySizeTableManager();
            return true;
        }
    }

    public class FamilySizeTableErrorInfo
    {
        public FamilySizeTableErrorType FamilySizeTableErrorType { get; internal set; } = FamilySizeTableErrorType.InvalidUnknown;

        public int InvalidColumnIndex { get; internal set; } = -1;

        public string FilePath { get; internal set; }
    }

    public interface IFamilyLoadOptions
    {
        bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues);
    }
}
