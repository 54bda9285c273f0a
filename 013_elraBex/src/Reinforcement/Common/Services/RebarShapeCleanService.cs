namespace Reinforcement.Common.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia;

    /// <summary>
    /// Удаление форм арматурных стержней, созданных Revit при создании армирования и не занятых ни одним
    /// стержнем: <see cref="Collect"/> запоминает формы документа до создания армирования, <see cref="Clean"/>
    /// удаляет новые неиспользуемые (вне транзакции)
    /// </summary>
    public static class RebarShapeCleanService
    {
        private static HashSet<ElementId> _existingShapeIds = new HashSet<ElementId>();

        /// <summary>
        /// Запомнить формы активного документа
        /// </summary>
        public static void Collect()
        {
            _existingShapeIds = new HashSet<ElementId>(GetShapes(ModPlus.UiApplication.ActiveUIDocument.Document).Select(s => s.Id));
        }

        /// <summary>
        /// Удалить формы, появившиеся после <see cref="Collect"/> и не используемые стержнями
        /// </summary>
        public static void Clean()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var usedShapeIds = new HashSet<ElementId>(new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .Select(e => e is Rebar rebar ? rebar.GetShapeId() : e is RebarInSystem rebarInSystem ? rebarInSystem.GetShapeId() : null)
                .Where(id => id != null));
            var unused = GetShapes(doc)
                .Select(s => s.Id)
                .Where(id => !_existingShapeIds.Contains(id) && !usedShapeIds.Contains(id))
                .ToList();
            _existingShapeIds.Clear();
            if (!unused.Any())
                return;

            using (var transaction = new Transaction(doc, "Clean rebar shapes"))
            {
                transaction.Start();
                doc.Delete(unused);
                transaction.Commit();
            }
        }

        private static IEnumerable<RebarShape> GetShapes(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(RebarShape)).Cast<RebarShape>();
    }
}
