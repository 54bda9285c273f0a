namespace Reinforcement.Common.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using Models;
    using RenbeRia;

    /// <summary>
    /// Формы арматурных стержней активного документа, подходящие для именованной формы: того же стиля (обычная
    /// или хомут) и вида определения (по дуге - для кольца и спирали, по сегментам - для прочих). Результаты
    /// хранятся до вызова <see cref="ClearCache"/>
    /// </summary>
    public class RebarShapeSearchService
    {
        private static RebarShapeSearchService _instance;
        private readonly Dictionary<RebarNamedShape, List<RebarShapeHolder>> _cache = new Dictionary<RebarNamedShape, List<RebarShapeHolder>>();

        /// <summary>
        /// Статический экземпляр
        /// </summary>
        public static RebarShapeSearchService Instance => _instance ??= new RebarShapeSearchService();

        /// <summary>
        /// Формы, подходящие для именованной формы, по имени
        /// </summary>
        /// <param name="namedShape">Именованная форма</param>
        public IEnumerable<RebarShapeHolder> GetRebarShapes(RebarNamedShape namedShape)
        {
            if (_cache.TryGetValue(namedShape, out var cached))
                return cached;

            var style = GetRebarStyle(namedShape);
            var byArc = namedShape is RebarNamedShape.Circle or RebarNamedShape.Spiral;
            var shapes = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfClass(typeof(RebarShape))
                .Cast<RebarShape>()
                .Where(s => s.RebarStyle == style && s.GetRebarShapeDefinition() is RebarShapeDefinitionByArc == byArc)
                .OrderBy(s => s.Name)
                .Select(s => new RebarShapeHolder(s))
                .ToList();
            _cache[namedShape] = shapes;
            return shapes;
        }

        /// <summary>
        /// Очистить кеш (после изменения модели или смены документа)
        /// </summary>
        public void ClearCache() => _cache.Clear();

        private static RebarStyle GetRebarStyle(RebarNamedShape namedShape)
        {
            return namedShape is RebarNamedShape.CShapedWithRevitHook
                or RebarNamedShape.SShapedWithRevitHook
                or RebarNamedShape.Girth
                or RebarNamedShape.Circle
                or RebarNamedShape.Triangular
                or RebarNamedShape.Rhombus
                or RebarNamedShape.SheerWithRevitHook
                or RebarNamedShape.SheerWithInnerHook
                ? RebarStyle.StirrupTie
                : RebarStyle.Standard;
        }
    }
}
