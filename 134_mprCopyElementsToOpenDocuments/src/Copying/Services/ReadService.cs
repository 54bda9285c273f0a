using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mprCopyElementsToOpenDocuments.Models;
using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.Copying.Services
{
    /// <summary>
    /// Чтение открытых документов и их элементов для деревьев окна
    /// </summary>
    public class ReadService
    {
        private readonly UIApplication _uiApplication;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadService"/> class.
        /// </summary>
        /// <param name="uiApplication">Приложение Revit</param>
        public ReadService(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
        }

        /// <summary>
        /// Активный документ
        /// </summary>
        public UIDocument ActiveUiDocument => _uiApplication.ActiveUIDocument;

        /// <summary>
        /// Источники элементов: открытые документы и загруженные в них связи
        /// </summary>
        public IEnumerable<IElementSource> GetElementSources()
        {
            return GetOpenDocuments()
                .Select(d => d.IsLinked ? (IElementSource)new LinkDocumentSource(d) : new HostDocumentSource(d))
                .ToList();
        }

        /// <summary>
        /// Открытые документы, не являющиеся связями
        /// </summary>
        public IEnumerable<RevitDocument> GetAllDocuments()
        {
            return GetOpenDocuments().Where(d => !d.IsLinked).Select(d => new RevitDocument(d, Transform.Identity)).ToList();
        }

        /// <summary>
        /// Экземпляры связи в открытых документах
        /// </summary>
        /// <param name="linkSource">Документ связи</param>
        public IEnumerable<LinkInstanceItem> GetLinkInstances(LinkDocumentSource linkSource)
        {
            return GetOpenDocuments()
                .Where(d => !d.IsLinked)
                .SelectMany(d => new FilteredElementCollector(d).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
                .Where(i => i.GetLinkDocument() == linkSource.LinkDocument)
                .Select(i => new LinkInstanceItem(i))
                .ToList();
        }

        /// <summary>
        /// Выбранные в модели элементы документа
        /// </summary>
        /// <param name="revitDocument">Документ</param>
        public ICollection<ElementId> GetSelectedElementIds(RevitDocument revitDocument)
        {
            return new UIDocument(revitDocument.Document).Selection.GetElementIds();
        }

        /// <summary>
        /// Группа типов: по категориям и семействам
        /// </summary>
        /// <param name="revitDocument">Документ</param>
        public GeneralItemsGroup GetAllRevitElementTypes(RevitDocument revitDocument)
        {
            var types = new FilteredElementCollector(revitDocument.Document)
                .WhereElementIsElementType()
                .Where(t => t.Category != null);
            return CreateGroup("Types", types, e => e.Category.Name, e => ((ElementType)e).FamilyName);
        }

        /// <summary>
        /// Группа элементов документа, не относящихся к модели: материалы, фильтры, шаблоны видов, цветовые
        /// схемы, образцы линий и штриховок, стандарты коробов, рабочие наборы
        /// </summary>
        /// <param name="revitDocument">Документ</param>
        public GeneralItemsGroup GetAllRevitElements(RevitDocument revitDocument)
        {
            var elements = new FilteredElementCollector(revitDocument.Document)
                .WhereElementIsNotElementType()
                .Where(e => e is Material || e is FilterElement || e is ColorFillScheme || e is FillPatternElement ||
                            e is LinePatternElement || (e is View v && v.IsTemplate) || (e.Category?.Id.Value == -2008144L));
            var group = CreateGroup(
                "Elements", elements, e => e is View ? "View templates" : e.Category?.Name ?? e.GetType().Name, null);

            var worksets = new FilteredWorksetCollector(revitDocument.Document).OfKind(WorksetKind.UserWorkset).ToList();
            if (revitDocument.Document.IsWorkshared && worksets.Any())
            {
                var worksetsGroup = new BrowserGroup("Worksets", group);
                foreach (var workset in worksets.OrderBy(w => w.Name))
                    worksetsGroup.Add(new BrowserItem(workset, worksetsGroup));
                group.Add(worksetsGroup);
            }

            return group;
        }

        /// <summary>
        /// Группа семейств: по категориям
        /// </summary>
        /// <param name="revitDocument">Документ</param>
        public GeneralItemsGroup GetAllFamilyElements(RevitDocument revitDocument)
        {
            var families = new FilteredElementCollector(revitDocument.Document)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .Where(f => !f.IsInPlace);
            return CreateGroup("Families", families, e => ((Family)e).FamilyCategory?.Name ?? string.Empty, null);
        }

        /// <summary>
        /// Группа видов (по типам видов) и листов
        /// </summary>
        /// <param name="revitDocument">Документ</param>
        public GeneralItemsGroup GetSheetsGroup(RevitDocument revitDocument)
        {
            var views = new FilteredElementCollector(revitDocument.Document)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(v => !v.IsTemplate && v.ViewType != ViewType.ProjectBrowser && v.ViewType != ViewType.SystemBrowser);
            return CreateGroup("Views and sheets", views, e => e is ViewSheet ? "Sheets" : ((View)e).ViewType.ToString(), null);
        }

        /// <summary>
        /// Элементы модели документа: группа на категорию, в ней - по именам
        /// </summary>
        /// <param name="revitDocument">Документ</param>
        public IEnumerable<GeneralItemsGroup> GetAllRevitModelElements(RevitDocument revitDocument)
        {
            return new FilteredElementCollector(revitDocument.Document)
                .WhereElementIsNotElementType()
                .Where(e => e.Category?.CategoryType == CategoryType.Model && e.OwnerViewId == ElementId.InvalidElementId &&
                            !(e is View) && e.get_BoundingBox(null) != null)
                .GroupBy(e => e.Category.Name)
                .OrderBy(g => g.Key)
                .Select(g => CreateGroup(g.Key, g, e => e.Name, null))
                .ToList();
        }

        /// <summary>
        /// Элементы модели документа связи
        /// </summary>
        /// <param name="linkInstance">Экземпляр связи</param>
        public IEnumerable<GeneralItemsGroup> GetAllRevitModelElements(LinkInstanceItem linkInstance)
        {
            return GetAllRevitModelElements(new RevitDocument(linkInstance.Instance.GetLinkDocument(), linkInstance.Transform));
        }

        private IEnumerable<Document> GetOpenDocuments()
        {
            return _uiApplication.Application.Documents.Cast<Document>().Where(d => d.IsValidObject).OrderBy(d => d.Title);
        }

        /// <summary>
        /// Группа верхнего уровня с вложенными группами по первому ключу и, если задан второй ключ, - по нему
        /// </summary>
        private static GeneralItemsGroup CreateGroup(
            string name, IEnumerable<Element> elements, Func<Element, string> groupKey, Func<Element, string> subGroupKey)
        {
            var group = new GeneralItemsGroup(name);
            foreach (var byKey in elements.GroupBy(groupKey).OrderBy(g => g.Key))
            {
                var keyGroup = new BrowserGroup(byKey.Key, group);
                foreach (var bySubKey in byKey.GroupBy(e => subGroupKey?.Invoke(e)).OrderBy(g => g.Key))
                {
                    var parent = keyGroup;
                    if (subGroupKey != null)
                    {
                        parent = new BrowserGroup(bySubKey.Key, keyGroup);
                        keyGroup.Add(parent);
                    }

                    foreach (var element in bySubKey.OrderBy(e => e.Name))
                        parent.Add(new BrowserItem(element, parent));
                }

                group.Add(keyGroup);
            }

            return group;
        }
    }
}
