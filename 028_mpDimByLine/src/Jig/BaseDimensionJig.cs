namespace mpDimByLine.Jig
{
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.GraphicsInterface;
    using Configurations;
    using ModPlusAPI;
    using Services;

    /// <summary>
    /// Базовый jig для линейных и угловых новов
    /// </summary>
    public abstract class BaseDimensionJig : DrawJig
    {
        /// <summary>Матодо для добавления точки в жиг</summary>
        protected abstract SamplerStatus SamplerCore(Point3d currentPoint);

        /// <summary>Инициализация базовой точки</summary>
        protected abstract void InitializeStartGeometryCore();

        /// <summary>Метод для рисования линии размера в жиге</summary>
        protected abstract void DrawDimensionPreview(WorldDraw draw);

        /// <summary>Обновление точек пересечения</summary>
        protected abstract void UpdateIntersections();

        /// <summary>Условия при которых изменения в точке курсора считаюстя значимыми для перерисовки жига</summary>
        protected abstract bool IsSignificantCursorChange(Point3d cursorPoint);

        /// <summary>Инициализирует новый экземпляр класса BaseDimensionJig</summary>
        protected BaseDimensionJig(DimensionService dimensionService, Configuration configuration)
        {
            // Fields are set before InitializeStartGeometry, because derived prompts run from this
            // constructor before the derived constructor body.
            DimensionService = dimensionService;
            Configuration = configuration;
            GroupEqualDimensions = configuration.GroupDimensions;
            // This calls a virtual method from the constructor, so derived fields are not yet
            // initialized when the override runs.
            InitializeStartGeometry();
        }

        /// <summary>Точка начала</summary>
        public Point3d StartPointValue => StartPoint;

        /// <summary>Выбранная точка для размещения линий размеров</summary>
        public Point3d? DimLinePoint { get; set; }

        /// <summary>DimensionService to generate dimensions (lines and text)</summary>
        protected DimensionService DimensionService { get; }

        /// <summary>Группировать одинаковые размеры или проставлять каждый</summary>
        protected bool GroupEqualDimensions { get; }

        /// <summary>True если была отмена по клику пользователя</summary>
        public bool IsCanceledByUser { get; set; }

        /// <summary>Последний статус</summary>
        public PromptStatus LastStatus { get; private set; }

        /// <summary>Configuration</summary>
        protected readonly Configuration Configuration;

        /// <summary>Starting point (base)</summary>
        protected Point3d StartPoint;

        /// <summary>Base point for OSNAP/Ortho/Polar</summary>
        protected Point3d BasePoint;

        /// <inheritdoc />
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions curPointOptions =
                new JigPromptPointOptions("\n" + Language.GetItem("msg2"))
                {
                    UserInputControls = UserInputControls.NullResponseAccepted,
                    UseBasePoint = true,
                    BasePoint = BasePoint
                };

            var result = prompts.AcquirePoint(curPointOptions);

            // Kept so callers can tell Enter or right-click (None) from Esc after Drag returns
            // Cancel.
            LastStatus = result.Status;

            if (result.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }

            // If not significant change
            if (!IsSignificantCursorChange(result.Value))
            {
                // Skipping small moves avoids recomputing intersections, which is the expensive
                // part of each sample.
                return SamplerStatus.NoChange;
            }

            // Set current point
            var res = SamplerCore(result.Value);

            // Current
            UpdateIntersections();

            return res;
        }

        private void InitializeStartGeometry() => InitializeStartGeometryCore();

        /// <inheritdoc />
        protected override bool WorldDraw(WorldDraw draw)
        {
            if (draw == null)
            {
                return false;
            }

            // Draw the dimensions.
            DrawDimensionPreview(draw);

            return true;
        }

        /// <summary>Минимальный шаг перерисовки в зависимости от системных переменных</summary>
        /// <returns>Минимальное расстояние до новой точки, для определения что нужно перерисовать</returns>
        protected static double GetMinRedrawStep() => JigHelper.IsOrthoOrPolarEnabled() ? 0 : 1;
    }
}
