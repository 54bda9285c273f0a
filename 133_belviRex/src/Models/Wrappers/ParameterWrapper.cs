/*
 * Wraps a Revit Parameter behind IParameter. Its name, shared GUID, built-in id and storage type
 * are read once and then cached. Values are read back as culture-formatted text. Writes are done
 * through Revit setters. SetReference turns a text value into an element reference in a fixed
 * order: special built-in parameters first (phases, element type, type name), then material
 * parameters, the subcategory parameter and family-type parameters. After that it checks whether
 * the current reference already has the name, then tries the per-document ReferenceCache, and
 * finally runs a name search. Most outcomes come back as a ProcessResultType instead of an
 * exception.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;
using belviRex.Enums;
using belviRex.Services;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Обертка для <see cref="Parameter"/>
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class ParameterWrapper : IParameter
    {
        /// <summary>
        /// Параметр, ссылающийся на подкатегорию
        /// </summary>
        private const BuiltInParameter SubCategoryParameter = (BuiltInParameter)(-1017002);

        /// <summary>
        /// Категория, в подкатегориях которой выполняется поиск
        /// </summary>
        private const BuiltInCategory SubCategoryOwnerCategory = (BuiltInCategory)(-2009000);

        /// <summary>
        /// Целочисленный параметр, значение которого читается из представления
        /// </summary>
        private const BuiltInParameter SwitchNotationParameter = (BuiltInParameter)(-1140087);

        private Parameter _parameter;
        /// <summary>
        /// These lazy caches are nullable so that "not read yet" differs from a real value. They
        /// are filled on first access and never reset, so they assume the wrapped parameter keeps
        /// the same definition.
        /// </summary>
        private StorageType? _storageType;
        private BuiltInParameter? _builtInParameter;
        private Guid? _guid;
        private string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterWrapper"/> class.
        /// </summary>
        /// <param name="parameter"><see cref="Parameter"/></param>
        public ParameterWrapper(Parameter parameter) => this._parameter = parameter;

        /// <inheritdoc />
        public string Name => this._name ?? (this._name = this._parameter.Definition.Name);

        /// <inheritdoc />
        public Guid Guid =>
            this._guid ?? (Guid)(this._guid = this._parameter.IsShared ? new Guid?(this._parameter.GUID) : new Guid?(Guid.Empty));

        /// <inheritdoc />
        public BuiltInParameter BuiltInParameter =>
            this._builtInParameter ??
            (BuiltInParameter)(this._builtInParameter =
                new BuiltInParameter?(((InternalDefinition)this._parameter.Definition).BuiltInParameter));

        /// <inheritdoc />
        public StorageType StorageType
        {
            get => this._storageType ?? (StorageType)(this._storageType = new StorageType?(this._parameter.StorageType));
        }

        /// <inheritdoc />
        public bool IsReadOnly => this._parameter.IsReadOnly;

        /// <inheritdoc />
        public string Value => this.GetValue();

        /// <inheritdoc />
        public string AsValueString => this._parameter.AsValueString();

        /// <inheritdoc />
        public bool HasValue => this._parameter.HasValue;

        /// <summary>
        /// Пустая ссылка параметра типа елемента или материала
        /// </summary>
        public bool IsEmptyReference =>
            this.StorageType == StorageType.ElementId && this._parameter.AsElementId() == ElementId.InvalidElementId;

        /// <summary>
        /// Отключение параметра от глобального параметра
        /// </summary>
        public void DissociateFromGlobalParameter()
        {
            // The check comes first, so parameters that cannot take a global parameter are left
            // untouched instead of being passed to DissociateFromGlobalParameter.
            if (this._parameter.CanBeAssociatedWithGlobalParameters())
                this._parameter.DissociateFromGlobalParameter();
        }

        /// <inheritdoc />
        public int? GetIntegerValue() => new int?(this._parameter.AsInteger());

        /// <summary>
        /// Установка значения параметра в виде строки
        /// </summary>
        /// <param name="valueString"></param>
        /// <returns></returns>
        public bool SetValueString(string valueString) => this._parameter.SetValueString(valueString);

        /// <inheritdoc />
        public bool Set(string value) => this._parameter.Set(value);

        /// <inheritdoc />
        public bool Set(int value) => this._parameter.Set(value);

        /// <inheritdoc />
        public bool Set(double value) => this._parameter.Set(value);

        /// <summary>
        /// Чтение элемента при условии что это - параметр типа "Elemet Id"
        /// </summary>
        /// <returns></returns>
        public Element GetReferencedElement()
        {
            // Returns null for non-ElementId storage, and also when the stored id does not resolve
            // to an element in the owning document (for example an empty reference).
            return this.StorageType == StorageType.ElementId &&
                   this._parameter.Element.Document.GetElement(this._parameter.AsElementId()) is Element element
                ? element
                : null;
        }

        /// <summary>
        /// Получение имени семейства для параметра типа "Element Id" основанного на параметре "Тип по каталогу"
        /// </summary>
        /// <returns></returns>
        public string GetFamilyTypeName()
        {
            // Non-ElementId parameters get null without calling the service.
            return this.StorageType == StorageType.ElementId ? FamilyTypeParameterService.GetTypeName(this._parameter) : null;
        }
        
        /// <summary>
        /// Назначение номера группы в параметре коммутации розеток "Имя\Номер группы (Дополнительный параметр)"
        /// </summary>
        /// <param name="value"></param>
        public ProcessResultType SetCircuitNaming(string value) => CircuitNamingService.SetCircuitNaming(this._parameter, value);

        /// <summary>
        /// Очистка ссылки параметра с типом данных "Element ID"
        /// </summary>
        public ProcessResultType ClearReference()
        {
            if (this.BuiltInParameter == BuiltInParameter.ELEM_TYPE_PARAM)
                // невозможно очистить параметр типа - семейства
                return ProcessResultType.NotFoundValidType;

            // A reference that is already empty is reported as unchanged, and no write is
            // attempted.
            if (IsEmptyReference)
                return ProcessResultType.SkipSameValue;

            // Revit may either return false or throw when this parameter does not accept an empty
            // id. Both cases are reported the same way.
            try
            {
                return this._parameter.Set(ElementId.InvalidElementId)
                    ? ProcessResultType.Set
                    : ProcessResultType.EmptyReferenceNotAllowed;
            }
            catch (Exception)
            {
                return ProcessResultType.EmptyReferenceNotAllowed;
            }
        }

        /// <summary>
        /// Установка значения параметра типа "Elemet Id"
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cache"></param>
        /// <returns></returns>
        public ProcessResultType SetReference(string value, ReferenceCache cache)
        {
            // Every lookup below (phases, types, materials, categories, cache, name search) is
            // resolved in the document of the parameter's own element.
            Document doc = this._parameter.Element.Document;
            switch (this.BuiltInParameter)
            {
                case BuiltInParameter.PHASE_CREATED:
                case BuiltInParameter.PHASE_DEMOLISHED:
                {
                    // Phases are matched by name through the cache. An unknown name gives
                    // ReferenceNotFound, and SetReferenceId skips the write when the phase is
                    // already set.
                    ElementId phaseId = cache.GetPhaseId(doc, value);
                    return phaseId == null ? ProcessResultType.ReferenceNotFound : SetReferenceId(phaseId);
                }

                case BuiltInParameter.ELEM_TYPE_PARAM:
                {
                    // The current type is compared case-insensitively first, so ChangeTypeId is
                    // never called when the requested name is already in use.
                    if (doc.GetElement(this._parameter.Element.GetTypeId()) is Element element &&
                        element.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                        return ProcessResultType.SkipSameValue;

                    // Only types Revit lists as valid for this element are candidates. The first
                    // one whose name matches case-insensitively is chosen.
                    ElementType elementType = this._parameter.Element.GetValidTypes().Select(doc.GetElement)
                        .OfType<ElementType>().FirstOrDefault(t =>
                            t.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                    if (elementType == null)
                        return ProcessResultType.NotFoundValidType;

                    this._parameter.Element.ChangeTypeId(elementType.Id);
                    // The notification only runs after ChangeTypeId returns. If ChangeTypeId
                    // throws, the exception propagates and no notification is sent.
                    ElementWrapperLight.NotifyTypeChanged();
                    return ProcessResultType.Set;
                }

                case BuiltInParameter.SYMBOL_NAME_PARAM:
                {
                    // When the parameter belongs to a type, that type itself is renamed.
                    if (this._parameter.Element is ElementType elementType)
                    {
                        // Similar types are scanned for a name clash, skipping the type itself.
                        // For family symbols, types from other families are also skipped. The
                        // comparison is exact and case-sensitive. Example: renaming to "600x600"
                        // clashes with a "600x600" in the same family, but not with one in a
                        // different family.
                        foreach (ElementId validId in elementType.GetSimilarTypes())
                        {
                            Element element = doc.GetElement(validId);
                            if (elementType.Id == validId)
                                continue;

                            // если отличается семейство - пропускаем
                            if (elementType is FamilySymbol familySymbol &&
                                element is FamilySymbol fs &&
                                familySymbol.Family.Id != fs.Family.Id)
                                continue;

                            // если найдено другое имя - выходим
                            if (element.Name == value)
                                return ProcessResultType.TypeWithSameNameExists;
                        }

                        // This check runs only after the clash scan finds nothing.
                        if (elementType.Name == value)
                            return ProcessResultType.SkipSameValue;

                        elementType.Name = value;
                        return ProcessResultType.Set;
                    }

                    // For an instance, its current type is renamed in place. This happens only if
                    // no other valid type already has the name (case-insensitive); otherwise
                    // TypeWithSameNameExists is returned.
                    if (doc.GetElement(this._parameter.Element.GetTypeId()) is Element typeElement)
                    {
                        if (typeElement.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                            return ProcessResultType.SkipSameValue;

                        ElementType et = this._parameter.Element.GetValidTypes().Select(doc.GetElement)
                            .OfType<ElementType>().FirstOrDefault(t =>
                                t.Name.Equals(value, StringComparison.OrdinalIgnoreCase));

                        if (et == null)
                        {
                            typeElement.Name = value;
                            return ProcessResultType.Set;
                        }

                        return ProcessResultType.TypeWithSameNameExists;
                    }

                    // If the element has no resolvable type, control leaves the switch and the
                    // generic reference handling below is used.
                    break;
                }
            }

            // Parameters whose data type is a material reference are resolved by material name
            // through the cache.
            if (this.StorageType == StorageType.ElementId &&
                this._parameter.Definition.GetDataType() == SpecTypeId.Reference.Material)
            {
                ElementId materialId = cache.GetMaterialId(doc, value);
                return materialId == null
                    ? ProcessResultType.ReferenceNotFound
                    : SetReferenceId(materialId);
            }

            // The value is matched case-insensitively against the subcategory names of the fixed
            // owner category. Each pattern guards one possible null step.
            if (this.BuiltInParameter == SubCategoryParameter &&
                doc.Settings.Categories is { } categories &&
                categories[SubCategoryOwnerCategory] is { } category &&
                category.SubCategories is { } nameMap &&
                nameMap.OfType<Category>().FirstOrDefault(c =>
                    c.Name.Equals(value, StringComparison.OrdinalIgnoreCase)) is Category subCategory)
            {
                return SetReferenceId(subCategory.Id);
            }

            // A null result from the family-type service means it did not handle the value, so
            // control continues to the generic search.
            if (this.StorageType == StorageType.ElementId && FamilyTypeParameterService.GetFamily(this._parameter) is
                    { } family &&
                FamilyTypeParameterService.Set(this._parameter, family, value, cache) is { } setResult)
            {
                return setResult;
            }

            // If the element already referenced carries the name, nothing is written.
            Element referencedElement = this.GetReferencedElement();
            if (referencedElement != null && ReferenceCache.HasName(referencedElement, value))
                return ProcessResultType.SkipSameValue;

            // The cache key is "parameter id|category id|type id". Elements with the same
            // parameter, category and type therefore share resolved ids. An element without a
            // category leaves the middle segment empty.
            string key = $"{this._parameter.Id}|{this._parameter.Element.Category?.Id}|{this._parameter.Element.GetTypeId()}";
            ElementId cacheId =
                cache.Find(doc, key, value, e => ReferenceCache.HasName(e, value));
            if (cacheId != null)
            {
                try
                {
                    // If Revit rejects the cached id by returning false or throwing, control falls
                    // through to the full name search instead of failing.
                    if (this._parameter.Set(cacheId))
                        return ProcessResultType.Set;
                }
                catch (Exception)
                {
                }
            }

            // Candidates found by name are tried in order, and the first one Revit accepts is
            // remembered under the key for later calls. Rejections are swallowed so the next
            // candidate can be tried.
            foreach (Element element in SelectionService.FindElementsByName(doc, value))
            {
                try
                {
                    if (this._parameter.Set(element.Id))
                    {
                        cache.Remember(key, value, element.Id);
                        return ProcessResultType.Set;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached when nothing was accepted: the cache missed and no named element was
            // accepted by Revit.
            return ProcessResultType.ReferenceNotFound;
        }

        /// <summary>
        /// Строковое представление
        /// </summary>
        /// <returns>Имя и значение параметра</returns>
        public override string ToString()
        {
            // Uses Value, so the output follows GetValue formatting (workset names, rounded
            // doubles).
            return this.Name + ": " + this.Value;
        }

        private ProcessResultType SetReferenceId(ElementId id)
        {
            // The ids are compared first, so an unchanged reference is reported as SkipSameValue
            // and not rewritten. A false return from Set becomes RevitNotSet.
            return this._parameter.AsElementId() == id
                ? ProcessResultType.SkipSameValue
                : this._parameter.Set(id) ? ProcessResultType.Set : ProcessResultType.RevitNotSet;
        }

        private string GetValue()
        {
            // Switches on the live storage type of the parameter, not on the cached StorageType
            // property.
            switch (this._parameter.StorageType)
            {
                case StorageType.None:
                    return string.Empty;
                case StorageType.Integer:
                    // For the workset parameter the integer is a WorksetId, so the workset's name
                    // is returned instead of the number.
                    return this._parameter.Definition is InternalDefinition
                               {
                                   BuiltInParameter: BuiltInParameter.ELEM_PARTITION_PARAM
                               }
                        ? this._parameter.Element.Document.GetWorksetTable()
                            .GetWorkset(new WorksetId(this._parameter.AsInteger())).Name
                        : this._parameter.Definition is InternalDefinition
                          {
                              // This one integer parameter is shown by its display string (null
                              // becomes empty). All other integers give their plain number.
                              BuiltInParameter: SwitchNotationParameter
                          }
                            ? this._parameter.AsValueString() ?? string.Empty
                            : this._parameter.AsInteger().ToString();
                case StorageType.Double:
                    // Converts from internal units to the parameter's own unit, rounds to 6
                    // decimals, then drops trailing zeros. Example: 1.5 internal feet with a
                    // millimetre unit gives 457.2, written as "457.2" (the decimal separator comes
                    // from the culture Utils supplies).
                    double num = Math.Round(UnitUtils.ConvertFromInternalUnits(this._parameter.AsDouble(),
                        this._parameter.GetUnitTypeId()),
                            6);
                    return num.ToString("0.###############", Utils.GetCultureInfo());
                case StorageType.ElementId:
                    return this._parameter.AsValueString();
                case StorageType.String:
                    // A string parameter with no value reads as an empty string.
                    return this._parameter.AsString() ?? string.Empty;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
