/*
 * Gathers Revit data for the add-in: open host models with their loaded links, element types,
 * parameters, phase filters, user worksets, materials, parameter filters, view templates,
 * categories and link elements. Most queries are FilteredElementCollector calls returned lazily as
 * IEnumerable, so the collector runs again on each enumeration. GetAllDocumentsFromAplication
 * pairs each host model with the link documents reached through GetRevitLinkInstances, which drops
 * unloaded links first.
 */
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.IO;
using norroLio.Models.Generic;
using norroLio.Models.Materials;
using norroLio.Models.Types;
using System.Collections.Generic;
using System.Linq;

namespace norroLio.Factories
{
    public static class RevitDataFactory
    {
        #region Document

        /// <summary>
        /// Returns host models sorted by title with ordinal comparison, each followed directly by
        /// its own loaded link documents, also sorted by title; linked documents are excluded from
        /// the top-level query, so they appear only under a host.
        /// </summary>
        public static IReadOnlyList<DocumentWrapper> GetAllDocumentsFromAplication()
        {
            List<DocumentWrapper> result = new List<DocumentWrapper>();
            IOrderedEnumerable<Document> modelDocuments = RenbeRia.ModPlus.UiApplication.Application.Documents
                .OfType<Document>()
                .Where(d => !d.IsFamilyDocument && !d.IsLinked)
                .OrderBy(d => d.Title, new OrdinalStringComparer());
            foreach (Document modelDocument in modelDocuments)
            {
                result.Add(new DocumentWrapper(modelDocument));
                // One entry is added per link instance, so a link placed twice in a host, or
                // loaded by two hosts, yields repeated wrappers for the same document.
                result.AddRange(
                    GetRevitLinkInstances(modelDocument)
                        .Select(l => l.GetLinkDocument())
                        .OrderBy(d => d.Title, new OrdinalStringComparer())
                        .Select(linkDoc => new DocumentWrapper(linkDoc)));
            }

            return result;
        }

        #endregion

        #region Element types

        /// <summary>
        /// Types without a category are dropped, and each wrapper is created only when the sequence
        /// is enumerated.
        /// </summary>
        public static IEnumerable<TypeWrapper> GetElementTypes(Document doc) =>
            new FilteredElementCollector(doc)
                .WhereElementIsElementType()
                .OfType<ElementType>()
                .Where(e => e.Category != null)
                .Select(e => new TypeWrapper(e));

        /// <summary>
        /// Keeps parameters of the four storage types that hold values; parameters with
        /// StorageType.None are skipped, so the list can be empty.
        /// </summary>
        public static List<ParamItem> GetParametersItems(Element elementType)
        {
            List<ParamItem> result = new List<ParamItem>();
            
            foreach (Parameter parameter in elementType.Parameters.OfType<Parameter>())
            {
                switch (parameter.StorageType)
                {
                    case StorageType.String:
                    case StorageType.Integer:
                    case StorageType.Double:
                    case StorageType.ElementId:
                        result.Add(new ParamItem(parameter));
                        break;
                }
            }

            return result;
        }

        public static List<ParamItem> GetNotBuiltParametersItems(View viewTemplate)
        {
            List<ParamItem> result = new List<ParamItem>();

            foreach (Parameter parameter in viewTemplate.Parameters.OfType<Parameter>())
            {
                // Only parameters without a built-in id pass: built-in ones carry a
                // BuiltInParameter other than INVALID, and definitions that are not
                // InternalDefinition fail the pattern test.
                if (parameter.Definition is InternalDefinition internalDefinition
                    && internalDefinition.BuiltInParameter == BuiltInParameter.INVALID)
                {
                    switch (parameter.StorageType)
                    {
                        case StorageType.String:
                        case StorageType.Integer:
                        case StorageType.Double:
                        case StorageType.ElementId:
                            result.Add(new ParamItem(parameter));
                            break;
                    }
                }
            }

            return result;
        }
        #endregion
        
        #region Phases

        public static IEnumerable<PhaseFilter> GetPhaseFilters(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(PhaseFilter)).OfType<PhaseFilter>();
        }

        #endregion

        #region Worksets

        public static IEnumerable<Workset> GetWorksets(Document doc)
        {
            // Only user worksets are returned; family, view and standard worksets are left out.
            return new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToWorksets();
        }
        
        /// <summary>
        /// Returns the first non-empty EDITED_BY value among the workset's non-type elements, in
        /// collector order, or an empty string when no element has an editor recorded.
        /// </summary>
        public static string GetWorkSetBorrower(Document doc, Workset workset)
        {
            ElementWorksetFilter wkFilter = new ElementWorksetFilter(workset.Id);
            FilteredElementCollector fec = new FilteredElementCollector(doc).WherePasses(wkFilter)
                .WhereElementIsNotElementType();
            
            foreach (Element element in fec)
            {
                string name = element.get_Parameter(BuiltInParameter.EDITED_BY)?.AsString();
                
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }

            return string.Empty;
        }
        
        #endregion

        #region Materials

        public static IEnumerable<MaterialWrapper> GetMaterialsWrappers(Document doc) =>
            GetMaterials(doc).Select(m => new MaterialWrapper(m));

        public static IEnumerable<Material> GetMaterials(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(Material)).OfType<Material>();
        }
        
        #endregion

        #region Parameter filters

        public static IEnumerable<ParameterFilterElement> GetParameterFilters(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement))
                .OfType<ParameterFilterElement>();
        }
        
        public static string GetCategoryName(Document doc, ElementId categoryId)
        {
            Category category = Category.GetCategory(doc, categoryId);
            // GetCategory gives null for an id that is not a category, and that case becomes an
            // empty string.
            return category?.Name ?? string.Empty;
        }
        
        #endregion

        #region View templates

        public static IEnumerable<View> GetViewTemplates(Document doc)
        {
            // Views and view templates share the View class, so IsTemplate is what separates the
            // templates.
            return new FilteredElementCollector(doc).OfClass(typeof(View))
                .OfType<View>().Where(v => v.IsTemplate);
        }
        
        #endregion
        
        #region Categories

        /// <summary>
        /// Lists UI-visible categories of type Model, AnalyticalModel or Annotation; hidden
        /// categories and every other category type are dropped.
        /// </summary>
        public static IReadOnlyList<Category> GetCategories(Document doc)
        {
            List<Category> result = new List<Category>();
                
            foreach (Category c in doc.Settings.Categories)
            {
                if (!c.IsVisibleInUI)
                    continue;

                if (c.CategoryType == CategoryType.Model ||
                    c.CategoryType == CategoryType.AnalyticalModel ||
                    c.CategoryType == CategoryType.Annotation)
                    result.Add(c);

            }

            return result;
        }

        #endregion
        
        #region Revit links

        public static IEnumerable<RevitLinkType> GetRevitLinks(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(RevitLinkType)).OfType<RevitLinkType>();
        }

        /// <summary>
        /// Instances whose link is not loaded return null from GetLinkDocument and are filtered
        /// out, so GetAllDocumentsFromAplication always receives a document here.
        /// </summary>
        public static IEnumerable<RevitLinkInstance> GetRevitLinkInstances(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>()
                .Where(i => i.GetLinkDocument() != null);
        }
        #endregion
    }
}
