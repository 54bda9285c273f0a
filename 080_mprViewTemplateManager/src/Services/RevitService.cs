/*
 * On construction, builds a wrapper for every view template in the active document and records, on
 * each wrapper, the ids of the non-template views that use it. DocumentData is created first and
 * handed to every wrapper, so all wrappers share its caches. The two selection helpers replace the
 * current Revit selection with the given ids.
 */
namespace mprViewTemplateManager.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia;
    using Models;

    /// <summary>
    /// Сервис работы с Revit
    /// </summary>
    public class RevitService
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="RevitService"/>
        /// </summary>
        public RevitService()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            DocumentData = new DocumentData(doc);

            var wrappersDictionary = new Dictionary<ElementId, ViewTemplateWrapper>();
            // The views are collected once into a list that is scanned twice: first the templates,
            // so the dictionary is complete before any view is matched to its template.
            var views = new FilteredElementCollector(doc).OfClass(typeof(View)).OfType<View>().ToList();
            foreach (var viewTemplate in views.Where(v => v.IsTemplate))
            {
                wrappersDictionary.Add(viewTemplate.Id, new ViewTemplateWrapper(viewTemplate, DocumentData));
            }

            foreach (var view in views.Where(v => !v.IsTemplate))
            {
                // Views whose ViewTemplateId matches no collected template, such as views without
                // a template, are skipped.
                if (wrappersDictionary.TryGetValue(view.ViewTemplateId, out var wrapper))
                    wrapper.AddViewId(view.Id);
            }

            // The list follows dictionary enumeration order; no sorting is applied here.
            ViewTemplates = wrappersDictionary.Values.ToList();
        }

        /// <summary>
        /// Обёртки шаблонов
        /// </summary>
        public List<ViewTemplateWrapper> ViewTemplates { get; }

        /// <summary>
        /// Данные документа
        /// </summary>
        public DocumentData DocumentData { get; }

        /// <summary>
        /// Выделить элементы
        /// </summary>
        /// <param name="viewTemplates">Элементы для выделения</param>
        public void SetSelected(IEnumerable<ViewTemplateWrapper> viewTemplates)
        {
            // SetElementIds replaces the current selection rather than adding to it.
            var ids = viewTemplates.Select(t => t.Id).ToList();
            ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
        }

        /// <summary>
        /// Выделить переданный набор идентификаторов
        /// </summary>
        /// <param name="ids">Идентификаторы элементов</param>
        public void ShowElements(List<ElementId> ids)
        {
            ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
        }
    }
}
