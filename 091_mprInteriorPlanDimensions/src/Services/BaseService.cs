namespace mprInteriorPlanDimensions.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Configurations;
    using Models;
    using Models.Wrappers;
    using RenbeRia.Utils;

    /// <summary>
    /// Базовый сервис простановки размеров по конфигурации
    /// </summary>
    public abstract class BaseService
    {
        private readonly BaseConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseService"/> class.
        /// </summary>
        /// <param name="uiApplication"><see cref="UIApplication"/></param>
        /// <param name="configuration">Конфигурация</param>
        protected BaseService(UIApplication uiApplication, BaseConfiguration configuration)
        {
            UiApplication = uiApplication;
            _configuration = configuration;
        }

        /// <summary>
        /// <see cref="UIApplication"/>
        /// </summary>
        protected UIApplication UiApplication { get; }

        /// <summary>
        /// Проставить размеры
        /// </summary>
        public abstract void Process();

        /// <summary>
        /// Определенные прямые оси из выбранных элементов
        /// </summary>
        /// <param name="selectedGrids">Выбранные оси</param>
        protected static List<LinearGridWrapper> GetGrids(IEnumerable<SelectedElementWrapper> selectedGrids) =>
            selectedGrids
                .Where(g => g.Element is Grid)
                .Select(g => new LinearGridWrapper(g))
                .Where(g => g.IsDefined)
                .ToList();

        /// <summary>
        /// Ближайшая к точке ось заданного направления (или null)
        /// </summary>
        /// <param name="grids">Оси</param>
        /// <param name="point">Точка (в координатах текущего документа)</param>
        /// <param name="gridDirection">Направление оси</param>
        protected static LinearGridWrapper GetNearestGrid(IEnumerable<LinearGridWrapper> grids, XYZ point, XYZ gridDirection) =>
            grids
                .Where(g => g.IsParallelTo(gridDirection))
                .OrderBy(g => g.GetNearestDistanceTo(point))
                .FirstOrDefault();

        /// <summary>
        /// Создать размер по линии и ссылкам (в открытой транзакции, на активном виде, выбранного типа), убрав
        /// сегменты нулевой длины
        /// </summary>
        /// <param name="line">Линия размера (в координатах текущего документа)</param>
        /// <param name="references">Ссылки</param>
        /// <returns>Размер или null, если ссылок меньше двух</returns>
        protected Dimension CreateDimension(Line line, ReferenceArray references)
        {
            if (references.Size < 2)
                return null;
            var createDimInfo = new CreateDimInfo(line);
            foreach (var reference in references)
                createDimInfo.References.Add(new ReferenceWrapper(reference, true));
            return CreateDimensionWithRemovingZeroes(createDimInfo, null);
        }

        /// <summary>
        /// Создать размер по линии и действительным ссылкам (в открытой транзакции, на активном виде, выбранного
        /// типа). Сегменты нулевой длины убираются: размер пересоздается без совпадающих ссылок
        /// </summary>
        /// <param name="createDimInfo">Информация о размере</param>
        /// <param name="selectedElement">Выбранный элемент (линия размера в его координатах)</param>
        /// <returns>Размер или null, если ссылок меньше двух</returns>
        protected Dimension CreateDimensionWithRemovingZeroes(CreateDimInfo createDimInfo, SelectedElementWrapper selectedElement)
        {
            var references = new ReferenceArray();
            foreach (var reference in createDimInfo.References.Where(r => r.IsValid && r.Reference != null))
                references.Append(reference.Reference);
            if (references.Size < 2)
                return null;

            var doc = UiApplication.ActiveUIDocument.Document;
            var view = UiApplication.ActiveUIDocument.ActiveGraphicalView;
            var dimensionType = _configuration.SelectedDimensionType?.DimensionType;
            var line = selectedElement?.TransformLine(createDimInfo.DimLine) ?? createDimInfo.DimLine;
            var dimension = dimensionType == null
                ? doc.Create.NewDimension(view, line, references)
                : doc.Create.NewDimension(view, line, references, dimensionType);
            if (dimension != null && dimension.TryRemoveZeroes(ref references))
            {
                doc.Delete(dimension.Id);
                dimension = dimensionType == null
                    ? doc.Create.NewDimension(view, line, references)
                    : doc.Create.NewDimension(view, line, references, dimensionType);
            }

            return dimension;
        }
    }
}
