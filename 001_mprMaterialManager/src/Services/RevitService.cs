/*
 * Builds a snapshot of the active document's materials when constructed and offers operations on
 * them. The constructor wraps every Material and gathers the distinct material class names. It
 * then records which ids use each material: first MEP system types whose parameters reference it,
 * then every view-independent, non-type element. Later document changes are not picked up until a
 * new instance is built. The appearance-asset methods create or duplicate assets under names made
 * unique by a numeric suffix, and they ignore Revit ApplicationException. They change the
 * document, so Revit needs them to run inside an open transaction.
 */
namespace mprMaterialManager.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Visual;
    using Autodesk.Revit.Exceptions;
    using Autodesk.Revit.UI;
    using Models;
    using RenbeRia;
    using Utils;

    public class RevitService
    {
        /// <summary>
        /// Compared by exact equality with each library asset's Name in GetGenericAsset.
        /// </summary>
        private const string GenericAppearanceAssetName = "Generic";

        /// <summary>
        /// Read in this order by GetSystemMaterials to find an element's duct or piping system type
        /// id.
        /// </summary>
        private static readonly BuiltInParameter[] SystemTypeParameters =
        {
            BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM
        };

        private readonly Document _doc;
        /// <summary>
        /// Filled once in the constructor. Only system types that reference at least one material
        /// become keys.
        /// </summary>
        private readonly Dictionary<ElementId, List<ElementId>> _materialIdsBySystemTypeId;
        /// <summary>
        /// The HashSet drops class names repeated across materials, so each class name appears
        /// once.
        /// </summary>
        private readonly HashSet<string> _materialClassNames = new HashSet<string>();

        public RevitService(PatternStorage patternStorage)
        {
            _doc = ModPlus.UiApplication.ActiveUIDocument.Document;

            var dsMaterialWrappers = new Dictionary<ElementId, MaterialWrapper>();
            // Collects every Material element in the document. It is enumerated lazily by the loop
            // below.
            var viewView3DCollector = new FilteredElementCollector(_doc)
                .OfClass(typeof(Material))
                .OfType<Material>();

            PatternElements = patternStorage.GetFillPatternElementWrappers(_doc);
            // The placeholder goes in before any wrapper is built, so each MaterialWrapper
            // receives a list that starts with the empty entry.
            PatternElements.Insert(0, new FillPatternElementWrapper());

            foreach (var material in viewView3DCollector)
            {
                var mw = new MaterialWrapper(material, PatternElements);
                // Dictionary.Add would throw on a repeated key. Element ids are unique within a
                // document, so each material gets exactly one wrapper.
                dsMaterialWrappers.Add(material.Id, mw);
                _materialClassNames.Add(material.MaterialClass);
            }

            // System type ids are recorded as users of a material in the same way that element ids
            // are.
            _materialIdsBySystemTypeId = GetMaterialIdsBySystemTypeId();
            foreach (var idsPair in _materialIdsBySystemTypeId)
            {
                foreach (var materialId in idsPair.Value)
                {
                    AddReference(materialId, idsPair.Key);
                }
            }

            // Scans every non-type element that is not owned by a single view. Type elements and
            // view-specific elements are not counted as material users.
            var fec = new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .WhereElementIsViewIndependent();

            foreach (var element in fec)
            {
                foreach (var materialId in MaterialUtils.GetAllMaterialIds(element))
                {
                    AddReference(materialId, element.Id);
                }
            }

            // Ids with no wrapper in the dictionary, such as InvalidElementId, are skipped
            // silently.
            void AddReference(ElementId materialId, ElementId elementId)
            {
                if (dsMaterialWrappers.TryGetValue(materialId, out var materialInstance))
                    materialInstance.AddElementId(elementId);
            }

            Materials = dsMaterialWrappers.Values.ToList();
        }

        /// <summary>Коллекция материалов проекта</summary>
        public List<MaterialWrapper> Materials { get; }

        /// <summary>Элементы паттернов заливки</summary>
        public IList<FillPatternElementWrapper> PatternElements { get; }

        /// <summary>Все имена классов материалов в проекте</summary>
        public List<string> GetMaterialClassNames => _materialClassNames.ToList();

        /// <summary>Установка нового внешнего образца</summary>
        /// <param name="material">Материал</param>
        /// <param name="name">Наименование материала</param>
        public void SetDefaultAppearanceAsset(Material material, string name)
        {
            // Only a material with no appearance asset gets a new one. An existing assignment is
            // never replaced.
            if (material.AppearanceAssetId != ElementId.InvalidElementId)
                return;

            // If Revit raises an ApplicationException while creating the asset, it is ignored and
            // the material stays without one.
            try
            {
                var assetElement = CreateAppearanceAssetElement(name);

                // Null when the application has no asset named "Generic". In that case the
                // material is left unchanged.
                if (assetElement != null)
                    material.AppearanceAssetId = assetElement.Id;
            }
            catch (ApplicationException)
            {
                // ignore
            }
        }

        /// <summary>Дублирование внешнего образца</summary>
        /// <param name="material">Материал</param>
        /// <param name="name">Наименование материала</param>
        public void DuplicateAppearanceAsset(Material material, string name)
        {
            // Returns without changes when the material has no appearance asset element.
            if (!(_doc.GetElement(material.AppearanceAssetId) is AppearanceAssetElement appearanceAssetElement))
                return;

            try
            {
                // The current asset is copied under a unique name and the material is pointed at
                // the copy. The original element is left as it is.
                material.AppearanceAssetId = appearanceAssetElement.Duplicate(GetUniqueAppearanceAssetName(name)).Id;
            }
            catch (ApplicationException)
            {
                // ignore
            }
        }

        /// <summary>Информация по материалу</summary>
        /// <param name="mat">Материал</param>
        public void ShowMaterialInfo(Material mat)
        {
            var aeid = mat.AppearanceAssetId;

            // Nothing is shown for a material that has no appearance asset element.
            if (_doc.GetElement(aeid) is AppearanceAssetElement ae)
            {
                var asset = ae.GetRenderingAsset();
                var rwa = new RenderAppearanceWrapper(asset);
                var pdc = rwa.GetProperties();

                // The first dialog reports only the count. The second dialog lists every property.
                TaskDialog.Show("Total properties", string.Format("Properties found: {0}", pdc.Count));

                // [s] Show them
                string title = ": Material Asset Properties";
                var td = new TaskDialog(title)
                {
                    MainInstruction = mat.Name + title
                };
                string txt = string.Empty;

                var pdl = new List<System.ComponentModel.PropertyDescriptor>(pdc.Count);
                foreach (System.ComponentModel.PropertyDescriptor pd in pdc)
                    pdl.Add(pd);

                // Properties are listed in name order. Each descriptor is treated as an
                // AssetPropertyWrapper so that its value can be read from the wrapper.
                foreach (AssetPropertyWrapper obj in pdl.OrderBy(pd => pd.Name).Cast<AssetPropertyWrapper>())
                {
                    var val = obj.GetValue(rwa);
                    // Each property adds one line, for example "name: X | type: Double | value:
                    // 0.5".
                    txt += string.Format("\nname: {0} | type: {1} | value: {2}", obj.Name, obj.PropertyType.Name, val);
                }

                td.MainContent = txt;
                td.Show();
            }
        }

        /// <summary>Установить выделенными материалы</summary>
        /// <param name="instanceItems">Элементы экземпляров</param>
        public void SetSelected(IEnumerable<MaterialWrapper> instanceItems)
        {
            // Selects the material elements themselves, by their ids.
            var ids = instanceItems.Select(instance => instance.Id).ToList();
            ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
        }

        /// <summary>Выбрать и показать элементы</summary>
        /// <param name="ids">Коллекция id материалов</param>
        public void ShowElements(List<ElementId> ids)
        {
            ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
        }

        /// <summary>Поиск материалов в системах</summary>
        /// <param name="element">Элемент, который необходимо пометить как использующийся в системе</param>
        /// <returns></returns>
        public IEnumerable<(ElementId materialElementId, ElementId systemId)> GetSystemMaterials(Element element)
        {
            // Stops early when no system type referenced any material.
            if (_materialIdsBySystemTypeId.Count == 0)
                yield break;

            foreach (var builtInParameter in SystemTypeParameters)
            {
                // The result is null when the element lacks this parameter; that parameter is then
                // skipped. For example, a pipe whose system type id maps to [m1, m2] yields (m1,
                // id) and then (m2, id).
                var systemTypeId = element.get_Parameter(builtInParameter)?.AsElementId();
                if (systemTypeId is null)
                    continue;
                if (!_materialIdsBySystemTypeId.TryGetValue(systemTypeId, out var materialIdsBySystemType))
                    continue;

                foreach (var materialId in materialIdsBySystemType)
                    yield return (materialId, systemTypeId);
            }
        }

        private AppearanceAssetElement CreateAppearanceAssetElement(string name)
        {
            // The unique name is worked out before the generic asset is looked up.
            var uniqueName = GetUniqueAppearanceAssetName(name);
            var asset = GetGenericAsset();
            if (asset != null)
                return AppearanceAssetElement.Create(_doc, uniqueName, asset);

            return null;
        }

        private Asset GetGenericAsset()
        {
            IList<Asset> assets = _doc.Application.GetAssets(AssetType.Appearance);

            // Returns the first asset whose name matches exactly, or null if none does.
            return assets.FirstOrDefault(asset => asset.Name == GenericAppearanceAssetName);
        }

        /// <summary>
        /// Example: with "Brick" and "Brick (1)" already taken, the name is in the set and i=1 is
        /// taken, so i rises to 2 and "Brick (2)" is returned. A name not yet used comes back
        /// unchanged.
        /// </summary>
        private string GetUniqueAppearanceAssetName(string name)
        {
            // Collects the names of all appearance asset elements in the document again on every
            // call.
            var hashSet = new HashSet<string>(GetAppearanceAssetElements().Select(e => e.Name));

            if (!hashSet.Contains(name))
                return name;

            int i = 1;
            while (hashSet.Contains($"{name} ({i})"))
            {
                i++;
            }

            return $"{name} ({i})";
        }

        private IEnumerable<AppearanceAssetElement> GetAppearanceAssetElements()
        {
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(AppearanceAssetElement))
                .OfType<AppearanceAssetElement>();
        }

        private Dictionary<ElementId, List<ElementId>> GetMaterialIdsBySystemTypeId()
        {
            var dictionary = new Dictionary<ElementId, List<ElementId>>();

            foreach (var systemType in new FilteredElementCollector(_doc)
                         .WhereElementIsElementType()
                         .OfType<MEPSystemType>())
            {
                // Distinct removes repeated ids, so each material appears once per system type.
                var materialIds = MaterialUtils.GetMaterialIdsFromParameters(systemType).Distinct().ToList();
                if (materialIds.Count > 0)
                    dictionary.Add(systemType.Id, materialIds);
            }

            return dictionary;
        }
    }
}
