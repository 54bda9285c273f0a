namespace mprSplitRebar.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    /// <summary>
    /// Сбор элементов документа, нужных для разрезки арматуры
    /// </summary>
    public static class ElementCollectorService
    {
        /// <summary>
        /// Все формы арматуры документа
        /// </summary>
        public static List<RebarShape> GetAllRebarShapes(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(RebarShape)).Cast<RebarShape>().ToList();

        /// <summary>
        /// Типы механических соединителей арматуры
        /// </summary>
        public static IEnumerable<FamilySymbol> GetCouplerTypes(Document doc) =>
            new FilteredElementCollector(doc)
                .OfClass(typeof(FamilySymbol))
                .OfCategory(BuiltInCategory.OST_Coupler)
                .Cast<FamilySymbol>();

        /// <summary>
        /// Имена типов соединителей в виде "Семейство. Тип", как их ищет разрезка; пустое имя, если их нет
        /// </summary>
        public static IEnumerable<string> GetCouplerNames(Document doc) =>
            GetCouplerTypes(doc).Select(s => s.FamilyName + ". " + s.Name).OrderBy(n => n).DefaultIfEmpty(string.Empty);

        /// <summary>
        /// Имена форм стержней с отгибом ("бутылка"): три сегмента - два параллельных участка и отгиб между ними;
        /// пустое имя (форму подбирает Revit), если их нет
        /// </summary>
        public static IEnumerable<string> GetBottleRebarShapeNames(Document doc) =>
            GetAllRebarShapes(doc)
                .Where(s => s.RebarStyle == RebarStyle.Standard &&
                            s.GetRebarShapeDefinition() is RebarShapeDefinitionBySegments { NumberOfSegments: 3 })
                .Select(s => s.Name)
                .OrderBy(n => n)
                .DefaultIfEmpty(string.Empty);

        /// <summary>
        /// Виды документа (не шаблоны), в которых задается видимость арматуры
        /// </summary>
        public static IEnumerable<View> GetAllViews(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => !v.IsTemplate);
    }
}
