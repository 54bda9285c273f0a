/*
 * Memoizes per-document lookups of element types, phase filters, worksets, parameter filters,
 * materials, material wrappers, view templates, categories and link types. Each list is fetched
 * once from RevitDataFactory, and later calls return the stored list. Every cache is a dictionary
 * keyed by the Document instance, so each open document gets its own entries. Nothing is evicted
 * or refreshed, so changes made to a document after its first lookup are not reflected. View
 * template wrappers are cached per document and per view id, and each wrapper receives this cache
 * so it can reuse the same lists.
 */
using Autodesk.Revit.DB;
using norroLio.Factories;
using norroLio.Models.Materials;
using norroLio.Models.Types;
using norroLio.Models.ViewTemplate;
using System.Collections.Generic;
using System.Linq;

namespace norroLio.Services
{
    public class DataCache
    {
        /// <summary>
        /// One dictionary per kind of data, all keyed by the document the data was read from; a
        /// document gets an entry only after its first request.
        /// </summary>
        private readonly Dictionary<Document,IReadOnlyList<TypeWrapper>> _elementTypesCache = 
            new Dictionary<Document, IReadOnlyList<TypeWrapper>>();

        private readonly Dictionary<Document,IReadOnlyList<PhaseFilter>> _phaseFiltersCache =
            new Dictionary<Document, IReadOnlyList<PhaseFilter>>();

        private readonly Dictionary<Document,IReadOnlyList<Workset>> _workSetsCache = 
            new Dictionary<Document, IReadOnlyList<Workset>>();

        private readonly Dictionary<Document,IReadOnlyList<ParameterFilterElement>> _parameterFiltersCache = 
            new Dictionary<Document, IReadOnlyList<ParameterFilterElement>>();

        private readonly Dictionary<Document,IReadOnlyList<Material>> _materialsCache = 
            new Dictionary<Document, IReadOnlyList<Material>>();

        private readonly Dictionary<Document,IReadOnlyList<MaterialWrapper>> _materialsWrapperCache = 
            new Dictionary<Document, IReadOnlyList<MaterialWrapper>>();

        private readonly Dictionary<Document,IReadOnlyList<View>> _viewTemplateCache = 
            new Dictionary<Document, IReadOnlyList<View>>();

        /// <summary>
        /// Two levels, document and then view element id, so a wrapper is built once per template
        /// view and reused on later calls.
        /// </summary>
        private readonly Dictionary<Document, Dictionary<ElementId, ViewTemplateWrapper>> _viewTemplateWrapperCache =
            new Dictionary<Document, Dictionary<ElementId, ViewTemplateWrapper>>();

        private readonly Dictionary<Document,IReadOnlyList<Category>> _categoriesCache = 
            new Dictionary<Document, IReadOnlyList<Category>>();

        private readonly Dictionary<Document,IReadOnlyList<RevitLinkType>> _docLinksCache =
            new Dictionary<Document, IReadOnlyList<RevitLinkType>>();

        /// <summary>
        /// Получение типоразмеров из кэша
        /// </summary>
        public IReadOnlyList<TypeWrapper> GetElementTypes(Document doc)
        {
            // On a miss, ToList snapshots the factory's sequence, so every later call for this
            // document returns that same list object without querying the document again.
            if (!_elementTypesCache.TryGetValue(doc, out var types))
            {
                types = RevitDataFactory.GetElementTypes(doc)
                    .ToList();

                // Indexer assignment stores the list and, unlike Add, would not throw if an entry
                // for this document already existed.
                _elementTypesCache[doc] =  types;
            }

            return types;
        }

        public IReadOnlyList<PhaseFilter> GetPhaseFilters(Document doc)
        {
            if (!_phaseFiltersCache.TryGetValue(doc, out var phaseFilters))
            {
                phaseFilters =
                    RevitDataFactory.GetPhaseFilters(doc)
                    .ToList();

                _phaseFiltersCache[doc] = phaseFilters;
            }

            return phaseFilters;
        }

        public IReadOnlyList<Workset> GetWorkSets(Document doc)
        {
            if (!_workSetsCache.TryGetValue(doc, out var workSets))
            {
                workSets = RevitDataFactory.GetWorksets(doc)
                    .ToList();

                _workSetsCache[doc] = workSets;
            }

            return workSets;
        }

        public IReadOnlyList<ParameterFilterElement> GetParameterFilters(Document doc)
        {
            if (!_parameterFiltersCache.TryGetValue(doc, out var parameterElements))
            {
                parameterElements = RevitDataFactory.GetParameterFilters(doc)
                    .ToList();

                _parameterFiltersCache[doc] = parameterElements;
            }

            return parameterElements;
        }

        public IReadOnlyList<Material> GetMaterials(Document doc)
        {
            if (!_materialsCache.TryGetValue(doc, out var materials))
            {
                materials = RevitDataFactory.GetMaterials(doc)
                    .ToList();

                _materialsCache[doc] = materials;
            }

            return materials;
        }

        public IReadOnlyList<MaterialWrapper> GetMaterialsWrappers(Document doc)
        {
            if (!_materialsWrapperCache.TryGetValue(doc, out var materials))
            {
                materials = RevitDataFactory.GetMaterialsWrappers(doc)
                    .ToList();

                _materialsWrapperCache[doc] = materials;
            }

            return materials;
        }

        public IReadOnlyList<View> GetViewTemplates(Document doc)
        {
            if (!_viewTemplateCache.TryGetValue(doc, out var viewTemplates))
            {
                viewTemplates = RevitDataFactory.GetViewTemplates(doc)
                    .ToList();

                _viewTemplateCache[doc] = viewTemplates;
            }

            return viewTemplates;
        }

        /// <summary>
        /// The document is taken from the view itself, so callers pass only the view; the inner
        /// per-document dictionary is created on the first request for that document.
        /// </summary>
        public ViewTemplateWrapper GetViewTemplateWrapper(View view)
        {
            var doc = view.Document;

            if (!_viewTemplateWrapperCache.TryGetValue(doc, out var docCache))
            {
                docCache = new Dictionary<ElementId, ViewTemplateWrapper>();
                _viewTemplateWrapperCache[doc] = docCache;
            }

            var viewId = view.Id;

            if (!docCache.TryGetValue(viewId, out var wrapper))
            {
                // The wrapper is given this cache, so data it pulls for its document comes from
                // the same memoized lists.
                wrapper = new ViewTemplateWrapper(view, this);
                docCache[viewId] = wrapper;
            }

            return wrapper;
        }

        public IReadOnlyList<Category> GetCategories(Document doc)
        {
            if (!_categoriesCache.TryGetValue(doc, out var categories))
            {
                // The factory result is stored as returned, without ToList, so it must already be
                // an IReadOnlyList<Category>.
                categories = RevitDataFactory.GetCategories(doc);

                _categoriesCache[doc] = categories;
            }

            return categories;
        }

        public IReadOnlyList<RevitLinkType> GetRevitLinks(Document doc)
        {
            if (!_docLinksCache.TryGetValue(doc, out var revitLinkTypes))
            {
                revitLinkTypes = RevitDataFactory.GetRevitLinks(doc).ToList();

                _docLinksCache[doc] = revitLinkTypes;
            }

            return revitLinkTypes;
        }
    }
}
