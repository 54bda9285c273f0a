using System;
using HostMgd.EditorInput;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using solnoriaDimByLine.Configurations;
using solnoriaDimByLine.Services;
using ModPlusAPI;
using Exception = System.Exception;

namespace solnoriaDimByLine.Jig;

/// <summary>
/// Базовый класс для выбора границ размеров левого-правого и верхнего-нижнего
/// </summary>
public abstract class BaseDimensionJig : DrawJig
{
    /// <summary>
    /// Конфигурация
    /// </summary>
    protected readonly Configuration Configuration;

    /// <summary>
    /// Начальная точка
    /// </summary>
    protected Point3d StartPoint;

    /// <summary>
    /// Базовая точка перетаскивания
    /// </summary>
    protected Point3d BasePoint;

    /// <summary>
    /// Базовый класс для выбора границ размеров
    /// </summary>
    protected BaseDimensionJig(DimensionService dimensionService, Configuration configuration)
    {
        // The service and configuration are assigned before InitializeStartGeometry runs, because
        // derived prompts run inside this constructor before derived field initialisers or
        // constructor bodies complete.
        DimensionService = dimensionService;
        Configuration = configuration;
        GroupEqualDimensions = configuration.GroupDimensions;
        // Calls a virtual method from the constructor: the derived override runs before the
        // derived constructor body, so it must not rely on fields set there.
        InitializeStartGeometry();
    }

    #region public properties
    /// <summary>
    /// Начальная точка
    /// </summary>
    public Point3d StartPointValue => StartPoint;

    /// <summary>
    /// Положение линии размеров
    /// </summary>
    public Point3d? DimLinePoint { get; set; }

    /// <summary>
    /// Сервис
    /// </summary>
    protected DimensionService DimensionService { get; }

    /// <summary>
    /// Группировать одинаковые размеры
    /// </summary>
    protected bool GroupEqualDimensions { get; }

    /// <summary>
    /// Отменено пользователем
    /// </summary>
    public bool IsCanceledByUser { get; set; }

    /// <summary>
    /// Последняя операция 
    /// </summary>
    public PromptStatus LastStatus { get; private set; }

    /// <inheritdoc />
    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var jigOptions = new JigPromptPointOptions($"\n{Language.GetItem("msg2")}")
        {
            UserInputControls = UserInputControls.NoZeroResponseAccepted,
            UseBasePoint = true,
            BasePoint = BasePoint
        };
        var dres = prompts.AcquirePoint(jigOptions);
        // Kept for the handler, which treats a drag that ended as Cancel with LastStatus None
        // (Enter with no point) as a finish.
        LastStatus = dres.Status;
        // В случае кнопок PromptStatus.Cancel или PromptStatus.Error, возвращаем SamplerStatus.Cancel;
        if (dres.Status != PromptStatus.OK)
            return SamplerStatus.Cancel;

        // Skipping small moves avoids recomputing intersections on every mouse event; NoChange
        // keeps the previous preview.
        if (!IsSignificantCursorChange(dres.Value))
            return SamplerStatus.NoChange;

        var result = SamplerCore(dres.Value);

        // Intersections are recomputed only after SamplerCore has stored the new cursor point.
        UpdateIntersections();

        return result;
    }
    #endregion

    #region Dimensions
    /// <summary>
    /// Инициализция начальной геометрии
    /// </summary>
    private void InitializeStartGeometry()
    {
        InitializeStartGeometryCore();
    }
    #endregion

    #region Jig
    /// <inheritdoc />
    protected override bool WorldDraw(WorldDraw draw)
    {
        if (draw == null) return false;

        DrawDimensionPreview(draw);

        return true;
    }
    #endregion

    #region static methods
    /// <summary>
    /// Минимальный шаг перерисовки -
    /// 0 - когда включен полярный шаг или орто
    /// 1 - в противном случае
    /// </summary>
    /// <returns></returns>
    protected static double GetMinRedrawStep()
    {
        // The step is in drawing units; 0 means any move is redrawn while snapping is active.
        return JigHelper.IsOrthoOrPolarEnabled() ? 0 : 1;
    }
    #endregion

    #region abstract methods
    /// <summary>
    /// Выполнение выборки (в перегрузку - <see cref="InitializeStartGeometryCore"/>, <see cref="DrawDimensionPreview"/>, <see cref="SamplerCore"/>)
    /// </summary>
    /// <param name="currentPoint">Текущая точка</param>
    protected abstract SamplerStatus SamplerCore(Point3d currentPoint);

    /// <summary>
    /// Инициализация начальной геометрии (в перегрузку - <see cref="InitializeStartGeometryCore"/>, <see cref="DrawDimensionPreview"/>, <see cref="SamplerCore"/>)
    /// </summary>
    protected abstract void InitializeStartGeometryCore();

    /// <summary>
    /// Вывод на экран предпросмотра размеров
    /// </summary>
    /// <param name="draw">Объект WorldDraw</param>
    protected abstract void DrawDimensionPreview(WorldDraw draw);

    /// <summary>
    /// Обновление пересечений
    /// </summary>
    protected abstract void UpdateIntersections();

    /// <summary>
    /// Проверка значимого изменения положения курсора
    /// </summary>
    /// <param name="cursorPoint">Текущая точка курсора</param>
    protected abstract bool IsSignificantCursorChange(Point3d cursorPoint);
    #endregion
}
