// Stand-in of the Revit API for running the add-ins here: the element, with its id, category, type, level,
// location, parameters, geometry and stored entities. An element made in code joins a document through
// Document.AddElement (or the Create methods of its class), which gives it its id.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Element : IDisposable
    {
        internal List<Parameter> ParameterList = new List<Parameter>();
        internal List<GeometryObject> GeometryObjects = new List<GeometryObject>();
        internal Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
        internal HashSet<long> HiddenInViews = new HashSet<long>();
        private string _name = string.Empty;
        private ElementId _typeId = ElementId.InvalidElementId;
        private Category _category;
        private BoundingBoxXYZ _boundingBox;

        public Element()
        {
        }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        public Document Document { get; internal set; }

        public string UniqueId => Document == null ? string.Empty : $"{Document.DocumentGuid}-{Id.Value:x8}";

        public virtual string Name
        {
            get => _name;
            set => _name = value ?? string.Empty;
        }

        /// <summary>The category; the model sets it, or the class gives its own when the element joins a document.</summary>
        public Category Category
        {
            get
            {
                if (_category != null || Document == null)
                    return _category;
                var bic = DefaultCategory;
                return bic == BuiltInCategory.INVALID ? null : Document.Settings.Categories.get_Item(bic);
            }
            set => _category = value;
        }

        internal virtual BuiltInCategory DefaultCategory => BuiltInCategory.INVALID;

        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

        public Location Location { get; set; }

        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;

        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;

        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;

        public WorksetId WorksetId { get; set; } = WorksetId.InvalidWorksetId;

        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;

        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;

        public ElementId AssemblyInstanceId { get; set; } = ElementId.InvalidElementId;

        public DesignOption DesignOption { get; set; }

        public bool Pinned { get; set; }

        public bool IsValidObject => Document != null && Document.Contains(this);

        public bool IsHidden(View view) => view != null && HiddenInViews.Contains(view.Id.Value);

        public ElementId GetTypeId() => _typeId;

        public ElementId ChangeTypeId(ElementId typeId)
        {
            _typeId = typeId ?? ElementId.InvalidElementId;
            OnTypeChanged();
            return Id;
        }

        internal virtual void OnTypeChanged()
        {
        }

        public bool IsValidType(ElementId typeId) =>
            Document?.GetElement(typeId) is ElementType type && (Category == null || type.Category?.Id == Category.Id);

        public ICollection<ElementId> GetValidTypes() =>
            Document.AllElements().OfType<ElementType>().Where(t => IsValidType(t.Id)).Select(t => t.Id).ToList();

        public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
        {
            if (Document == null || phaseId == null)
                return ElementOnPhaseStatus.Existing;
            var order = Document.Phases.OfType<Phase>().Select(p => p.Id).ToList();
            var at = order.IndexOf(phaseId);
            var created = order.IndexOf(CreatedPhaseId);
            var demolished = order.IndexOf(DemolishedPhaseId);
            if (created >= 0 && at >= 0 && created > at)
                return ElementOnPhaseStatus.Future;
            if (demolished >= 0 && at >= 0 && demolished <= at)
                return demolished == at ? ElementOnPhaseStatus.Demolished : ElementOnPhaseStatus.Past;
            return created == at ? ElementOnPhaseStatus.New : ElementOnPhaseStatus.Existing;
        }

        #region Parameters

        public ParameterSet Parameters => new ParameterSet(AllParameters());

        public ParameterMap ParametersMap
        {
            get
            {
                var map = new ParameterMap();
                foreach (var p in AllParameters())
                    map.Insert(p.Definition.Name, p);
                return map;
            }
        }

        public IList<Parameter> GetOrderedParameters() => AllParameters().ToList();

        /// <summary>The stored parameters and the built-in ones that read the element's own state.</summary>
        internal IEnumerable<Parameter> AllParameters()
        {
            AddBoundParameters();
            foreach (var p in ParameterList)
                yield return p;
            foreach (var bip in LiveParameters())
            {
                if (ParameterList.All(p => p.Definition is not InternalDefinition d || d.BuiltInParameter != bip))
                {
                    var live = LiveParameter(bip);
                    if (live != null)
                        yield return live;
                }
            }
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            var stored = ParameterList.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
            return stored ?? LiveParameter(parameterId);
        }

        public Parameter get_Parameter(Guid guid)
        {
            AddBoundParameters();
            return ParameterList.FirstOrDefault(p => p.GUID == guid && guid != Guid.Empty);
        }

        public Parameter get_Parameter(Definition definition)
        {
            if (definition == null)
                return null;
            AddBoundParameters();
            if (definition is InternalDefinition { BuiltInParameter: not BuiltInParameter.INVALID } d)
                return get_Parameter(d.BuiltInParameter);
            if (definition is ExternalDefinition e)
                return get_Parameter(e.GUID);
            return ParameterList.FirstOrDefault(p => ReferenceEquals(p.Definition, definition)) ??
                   ParameterList.FirstOrDefault(p => p.Definition.Name == definition.Name);
        }

        public Parameter get_Parameter(ForgeTypeId parameterTypeId) =>
            AllParameters().FirstOrDefault(p => p.GetTypeId() == parameterTypeId);

        public Parameter GetParameter(ForgeTypeId parameterTypeId) => get_Parameter(parameterTypeId);

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);

        public IList<Parameter> GetParameters(string name) => AllParameters().Where(p => p.Definition.Name == name).ToList();

        /// <summary>The parameter with the id (a built-in parameter's or a parameter element's).</summary>
        internal Parameter ParameterById(ElementId id)
        {
            if (id == null)
                return null;
            if (id.Value < 0)
                return get_Parameter((BuiltInParameter)id.Value);
            return AllParameters().FirstOrDefault(p => p.Id == id);
        }

        /// <summary>Adds a stored parameter (the model is built with it).</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            ParameterList.Add(parameter);
            return parameter;
        }

        /// <summary>Adds a project parameter by name with its value.</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value = null, ForgeTypeId dataType = null, bool isReadOnly = false)
        {
            var parameter = new Parameter(new InternalDefinition(name, dataType ?? Parameter.DefaultDataType(storageType)), storageType) { IsReadOnly = isReadOnly };
            if (value != null)
                parameter.Store(value);
            return AddParameter(parameter);
        }

        /// <summary>Adds a built-in parameter with its value, in place of one the element already has.</summary>
        public Parameter AddParameter(BuiltInParameter builtInParameter, StorageType storageType, object value = null, ForgeTypeId dataType = null, bool isReadOnly = false)
        {
            ParameterList.RemoveAll(p => p.Definition is InternalDefinition d && d.BuiltInParameter == builtInParameter);
            var parameter = new Parameter(InternalDefinition.Of(builtInParameter, dataType ?? Parameter.DefaultDataType(storageType)), storageType) { IsReadOnly = isReadOnly };
            if (value != null)
                parameter.Store(value);
            return AddParameter(parameter);
        }

        /// <summary>The stored built-in parameter, added without a value where it is missing.</summary>
        internal Parameter Param(BuiltInParameter builtInParameter, StorageType storageType, ForgeTypeId dataType = null) =>
            ParameterList.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == builtInParameter) ??
            AddParameter(builtInParameter, storageType, null, dataType);

        /// <summary>Adds, without a value, the project parameters bound to the element's category that it doesn't hold.</summary>
        private void AddBoundParameters()
        {
            if (Document == null || Category == null)
                return;
            foreach (var pair in Document.ParameterBindings.Items)
            {
                if (pair.Value is ElementBinding binding && binding is TypeBinding == this is ElementType &&
                    binding.Categories.Contains(Category) && ParameterList.All(p => p.Definition.Name != pair.Key.Name))
                    AddParameter(new Parameter(pair.Key, StorageTypeOf(pair.Key.GetDataType())));
            }
        }

        private static StorageType StorageTypeOf(ForgeTypeId dataType)
        {
            var id = dataType?.TypeId ?? string.Empty;
            if (id.StartsWith("spec:string"))
                return StorageType.String;
            if (id.StartsWith("spec:int") || id.StartsWith("spec:boolean"))
                return StorageType.Integer;
            return id.StartsWith("spec:reference") ? StorageType.ElementId : StorageType.Double;
        }

        /// <summary>Built-in parameters that read and write the element's own state.</summary>
        internal virtual IEnumerable<BuiltInParameter> LiveParameters()
        {
            yield return BuiltInParameter.ELEM_TYPE_PARAM;
        }

        internal virtual Parameter LiveParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.ELEM_TYPE_PARAM:
                    return _typeId == ElementId.InvalidElementId && !(this is Instance)
                        ? null
                        : Parameter.Live(this, bip, StorageType.ElementId, () => GetTypeId(), v =>
                        {
                            ChangeTypeId((ElementId)v);
                            return true;
                        });
                case BuiltInParameter.ELEM_FAMILY_PARAM:
                case BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM:
                    return Document?.GetElement(GetTypeId()) is ElementType
                        ? Parameter.Live(this, bip, StorageType.ElementId, () => GetTypeId(), null)
                        : null;
                case BuiltInParameter.ELEM_PARTITION_PARAM:
                    return Document != null && Document.IsWorkshared
                        ? Parameter.Live(this, bip, StorageType.Integer, () => WorksetId.IntegerValue, v =>
                        {
                            WorksetId = new WorksetId((int)v);
                            return true;
                        })
                        : null;
                case BuiltInParameter.SYMBOL_NAME_PARAM:
                case BuiltInParameter.ALL_MODEL_TYPE_NAME:
                    return Document?.GetElement(GetTypeId()) is ElementType type
                        ? Parameter.Live(this, bip, StorageType.String, () => type.Name, null)
                        : null;
                case BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM:
                    return Document?.GetElement(GetTypeId()) is ElementType t
                        ? Parameter.Live(this, bip, StorageType.String, () => t.FamilyName, null)
                        : null;
                case BuiltInParameter.PHASE_CREATED:
                    return CreatedPhaseId == ElementId.InvalidElementId
                        ? null
                        : Parameter.Live(this, bip, StorageType.ElementId, () => CreatedPhaseId, v =>
                        {
                            CreatedPhaseId = (ElementId)v;
                            return true;
                        });
                case BuiltInParameter.PHASE_DEMOLISHED:
                    return CreatedPhaseId == ElementId.InvalidElementId
                        ? null
                        : Parameter.Live(this, bip, StorageType.ElementId, () => DemolishedPhaseId, v =>
                        {
                            DemolishedPhaseId = (ElementId)v;
                            return true;
                        });
                default:
                    return null;
            }
        }

        #endregion

        #region Geometry

        /// <summary>The geometry the model gave the element.</summary>
        public IList<GeometryObject> ModelGeometry => GeometryObjects;

        /// <summary>
        /// Only ComputeReferences is read from the options in this stub, so the detail level and
        /// view never change what comes back, unlike Revit, where they decide which geometry is
        /// returned.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            if (GeometryObjects.Count == 0 && Location is not LocationCurve)
                return null;
            var objects = new List<GeometryObject>(GeometryObjects);
            if (objects.Count == 0 && Location is LocationCurve lc)
                objects.Add(lc.Curve);
            foreach (var o in objects)
            {
                o.Owner = this;
                o.IsElementGeometry = true;
            }

            if (options?.ComputeReferences == true)
            {
                foreach (var o in objects)
                    GeometryReferences.Assign(this, o);
            }

            return new GeometryElement(objects);
        }

        /// <summary>The box the model set, else the box of the geometry or of the location.</summary>
        public BoundingBoxXYZ ModelBoundingBox
        {
            get => _boundingBox;
            set => _boundingBox = value;
        }

        /// <summary>
        /// The view is not used in this stub, so every view gets the same box, unlike Revit, which
        /// gives the box as the element is shown in that view when a view is passed.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (_boundingBox != null)
                return new BoundingBoxXYZ { Min = _boundingBox.Min, Max = _boundingBox.Max, Transform = _boundingBox.Transform };
            var points = new List<XYZ>();
            foreach (var o in GeometryObjects)
                points.AddRange(GeometryPoints.Of(o));
            if (points.Count == 0)
            {
                switch (Location)
                {
                    case LocationCurve lc:
                        points.AddRange(lc.Curve.Tessellate());
                        break;
                    case LocationPoint lp:
                        points.Add(lp.Point);
                        break;
                }
            }

            return BoundingBoxXYZ.Of(points);
        }

        public IList<ElementId> GetGeneratingElementIds(GeometryObject geometryObject) =>
            geometryObject?.Owner != null ? new List<ElementId> { geometryObject.Owner.Id } : new List<ElementId>();

        public GeometryObject GetGeometryObjectFromReference(Reference reference) =>
            GeometryObjects.FirstOrDefault(o => o is Face f && f.Reference == reference || o is Edge e && e.Reference == reference || o is Curve c && c.Reference == reference) ??
            GeometryObjects.OfType<Solid>().SelectMany(s => s.Faces.OfType<Face>().Cast<GeometryObject>().Concat(s.Edges.OfType<Edge>()))
                .FirstOrDefault(o => o is Face f && f.Reference == reference || o is Edge e && e.Reference == reference);

        public IList<Subelement> GetSubelements() => new List<Subelement> { new Subelement(this) };

        #endregion

        #region Materials

        /// <summary>The materials of the element with their area and volume (set by the model).</summary>
        public IDictionary<ElementId, (double Area, double Volume)> Materials { get; } = new Dictionary<ElementId, (double, double)>();

        /// <summary>
        /// Paint materials are not kept in this stub, so asking for them always gives an empty
        /// list, unlike Revit, which returns the materials painted on the element's faces.
        /// </summary>
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            returnPaintMaterials ? new List<ElementId>() : Materials.Keys.ToList();

        #endregion

        #region Dependents and storage

        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            Document == null
                ? new List<ElementId>()
                : Document.DependentsOf(this).Where(e => filter == null || filter.PassesFilter(e)).Select(e => e.Id).ToList();

        public Entity GetEntity(Schema schema) =>
            schema != null && Entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();

        public void SetEntity(Entity entity)
        {
            if (entity?.Schema != null)
                Entities[entity.Schema.GUID] = entity.Copy();
        }

        public bool DeleteEntity(Schema schema) => schema != null && Entities.Remove(schema.GUID);

        public IList<Guid> GetEntitySchemaGuids() => Entities.Keys.ToList();

        public ExternalFileReference ExternalFileReference { get; set; }

        public bool IsExternalFileReference() => ExternalFileReference != null;

        public ExternalFileReference GetExternalFileReference() => ExternalFileReference;

        #endregion
        #region Change types for updaters

        public static ChangeType GetChangeTypeElementAddition() => new ChangeType("Addition");

        public static ChangeType GetChangeTypeParameter(ElementId parameterId) => new ChangeType("Parameter:" + parameterId);

        public static ChangeType GetChangeTypeParameter(Parameter parameter) => GetChangeTypeParameter(parameter.Id);

        #endregion

        /// <summary>Called on a copy of the element, to give it its own parts where it would share them.</summary>
        internal virtual void OnCopied()
        {
        }

        /// <summary>Called when the element joins a document.</summary>
        internal virtual void OnAdded()
        {
        }

        public void Dispose()
        {
        }

        public override string ToString() => $"{GetType().Name} {Id} {Name}";
    }

    public class ChangeType
    {
        internal ChangeType(string kind) => Kind = kind;

        internal string Kind { get; }

        public override bool Equals(object obj) => obj is ChangeType c && c.Kind == Kind;

        public override int GetHashCode() => Kind.GetHashCode();
    }

    public class Subelement
    {
        internal Subelement(Element element) => Element = element;

        public Element Element { get; }

        public Document Document => Element.Document;

        public ElementId GetTypeId() => Element.GetTypeId();

        public ElementId TypeId => Element.GetTypeId();

        public void ChangeTypeId(ElementId typeId) => Element.ChangeTypeId(typeId);

        public ICollection<ElementId> GetValidTypes() => Element.GetValidTypes();

        public Reference GetReference() => new Reference(Element);

        public IList<ElementId> GetAllParameters() => Element.AllParameters().Select(p => p.Id).ToList();

        public string UniqueId => Element.UniqueId;

        public Category Category => Element.Category;

        public GeometryObject GetGeometryObject(View view) => Element.get_Geometry(new Options { View = view });

        public ParameterValue GetParameterValue(ElementId parameterId)
        {
            var p = Element.ParameterById(parameterId);
            if (p == null || !p.HasValue)
                return new NullParameterValue();
            return p.StorageType switch
            {
                StorageType.String => new StringParameterValue(p.AsString()),
                StorageType.Double => new DoubleParameterValue(p.AsDouble()),
                StorageType.Integer => new IntegerParameterValue(p.AsInteger()),
                StorageType.ElementId => new ElementIdParameterValue(p.AsElementId()),
                _ => new NullParameterValue(),
            };
        }

        public void SetParameterValue(ElementId parameterId, ParameterValue value)
        {
            var p = Element.ParameterById(parameterId) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The subelement has no such parameter.");
            switch (value)
            {
                case StringParameterValue s:
                    p.Set(s.Value);
                    break;
                case DoubleParameterValue d:
                    p.Set(d.Value);
                    break;
                case IntegerParameterValue i:
                    p.Set(i.Value);
                    break;
                case ElementIdParameterValue e:
                    p.Set(e.Value);
                    break;
                default:
                    p.ClearValue();
                    break;
            }
        }

        public bool IsValidObject => Element.IsValidObject;
    }

    public abstract class ElementType : Element
    {
        private string _familyName;

        /// <summary>The family name; a system family is named after its class where the model sets none.</summary>
        public virtual string FamilyName
        {
            get => _familyName ?? GetType().Name;
            set => _familyName = value;
        }

        public ICollection<ElementId> GetSimilarTypes() =>
            Document.AllElements().OfType<ElementType>().Where(t => t.GetType() == GetType() && t.Category?.Id == Category?.Id)
                .Select(t => t.Id).ToList();

        /// <summary>A copy of the type under a new name.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (Document.AllElements().OfType<ElementType>().Any(t => t.GetType() == GetType() && t.Name == name && t.FamilyName == FamilyName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var copy = (ElementType)Document.CopyOf(this);
            copy.Name = name;
            return copy;
        }

        internal override IEnumerable<BuiltInParameter> LiveParameters()
        {
            yield return BuiltInParameter.SYMBOL_NAME_PARAM;
            yield return BuiltInParameter.ALL_MODEL_TYPE_NAME;
            yield return BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM;
        }

        internal override Parameter LiveParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.SYMBOL_NAME_PARAM:
                case BuiltInParameter.ALL_MODEL_TYPE_NAME:
                    return Parameter.Live(this, bip, StorageType.String, () => Name, v =>
                    {
                        Name = (string)v;
                        return true;
                    });
                case BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM:
                    return Parameter.Live(this, bip, StorageType.String, () => FamilyName, null);
                default:
                    return base.LiveParameter(bip);
            }
        }
    }
}
