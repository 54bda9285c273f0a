/*
 * Keeps the latest set of built dimensions between a live preview and the final insertion into the
 * drawing. Each UpdateAndDraw call rebuilds the list with a fresh linear or arc builder and
 * replaces the stored list. When preview is on, it also draws the list through WorldDraw without
 * adding anything to the database. ApplyDimensionsToDocument then appends whatever the last update
 * produced to the current space, so it has nothing to add until an update has run. Style and
 * offset are read once from the configuration at construction.
 */
namespace mpDimByLine.Services
{
    using System.Collections.Generic;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.GraphicsInterface;
    using Configurations;
    using Utils;

    /// <summary>
    /// Сервис для работы с размерами на интуитивном рисовании
    /// </summary>
    public class DimensionService
    {
        private readonly ObjectId _dimStyleId;
        private readonly double _offset;
        private bool _showPreviewDimensions;

        /// <summary>
        /// Holds the entities from the most recent update. They stay outside the database until
        /// ApplyDimensionsToDocument appends them.
        /// </summary>
        private List<Entity> _pendingDimensions = new List<Entity>();

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="DimensionService"/>
        /// </summary>
        /// <param name="configuration">Настройки</param>
        public DimensionService(Configuration configuration)
        {
            // The style is resolved by name only here, so later changes to the configuration do
            // not affect this instance.
            if (DimUtils.IsDimStyleExistsInCurrentDocument(configuration.SelectedDimStyle.Name))
                _dimStyleId = DimUtils.GetDimStyleId(configuration.SelectedDimStyle.Name);
            else
            {
                // Если стиль размера не существует - пробуем найти текущий для документа
                var doc = Application.DocumentManager.MdiActiveDocument;
                _dimStyleId = doc.Database.Dimstyle;
            }

            _offset = configuration.DimensionLineOffset;
            _showPreviewDimensions = configuration.ShowPreviewDimensions;
        }
        
        /// <summary>
        /// Switching preview off only stops drawing. The list is still rebuilt on every update, so
        /// ApplyDimensionsToDocument still has something to add.
        /// </summary>
        public bool ShowPreviewDimensions
        {
            get => _showPreviewDimensions;
            set => _showPreviewDimensions = value;
        }

        /// <summary>
        /// Обновляет список размеров и выводит на экран, если включен предварительный просмотр
        /// </summary>
        public void UpdateAndDraw(WorldDraw draw, List<Point3d> intersectionPoints, bool groupEqual = false, Point3d? dimLinePoint = null)
        {
            // Without a draw context the stored list is left unchanged, so an earlier result stays
            // pending.
            if (draw == null)
                return;
            
            var builder = new DimensionBuilder(_dimStyleId, _offset);
            // The previous pending entities are dropped and replaced by the new result.
            _pendingDimensions = builder.Build(intersectionPoints, groupEqual, dimLinePoint);

            if (!_showPreviewDimensions)
                return;

            DrawDimensionList(draw, _pendingDimensions);
        }

        /// <summary>
        /// Обновляет список арочных размеров и выводит на экран, если включен предварительный просмотр
        /// </summary>
        public void UpdateAndDraw(WorldDraw draw, List<Point3d> intersectionPoints, Point3d center, double radius, bool groupEqual = false)
        {
            if (draw == null)
                return;
            
            // A builder is made per call because center and radius are fixed in its constructor.
            var builder = new ArcDimensionBuilder(center, radius, _dimStyleId, _offset);
            _pendingDimensions = builder.Build(intersectionPoints, groupEqual);

            if (!_showPreviewDimensions)
                return;

            DrawDimensionList(draw, _pendingDimensions);
        }

        /// <summary>
        /// Вносит текущий список размеров в чертёж
        /// </summary>
        public void ApplyDimensionsToDocument(out int countOfCreatedDimensions)
        {
            // The count is set before anything is written and equals the size of the pending list.
            countOfCreatedDimensions = _pendingDimensions.Count;
            if (_pendingDimensions == null || _pendingDimensions.Count < 1)
                return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            var acCurDb = doc.Database;

            // The current space is opened for write inside an open-close transaction so the new
            // entities can be appended to it.
            using (var tr = acCurDb.TransactionManager.StartOpenCloseTransaction())
            {
                var currentSpace = (BlockTableRecord)tr.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite, false);
                foreach (Entity entity in _pendingDimensions)
                {
                    // Директива для аннотативных размеров
                    if (entity is Dimension dimension)
                    {
                        // For an annotative style, the dimension is marked annotative and given
                        // the drawing's current annotation scale. A failure to add that scale is
                        // swallowed so insertion carries on.
                        if (dimension.DimensionStyle.GetObject(OpenMode.ForRead, false) is DimStyleTableRecord dimStyle &&
                            dimStyle.Annotative == AnnotativeStates.True)
                        {
                            dimension.Annotative = dimStyle.Annotative;
                            try
                            {
                                Autodesk.AutoCAD.Internal.ObjectContexts.AddContext(dimension, acCurDb.Cannoscale);
                            }
                            catch
                            {
                                // ignore
                            }
                        }
                    }
                    
                    // Each entity is appended to the space before being registered with the
                    // transaction.
                    currentSpace.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                
                tr.Commit();
            }
        }

        private static void DrawDimensionList(WorldDraw draw, List<Entity> dimensions)
        {
            if (dimensions == null)
                return;

            // Each entity draws itself into the transient context. Null entries are skipped.
            foreach (Drawable drawable in dimensions)
            {
                drawable?.WorldDraw(draw);
            }
        }
    }
}
