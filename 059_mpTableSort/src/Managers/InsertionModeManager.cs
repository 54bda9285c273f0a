/*
 * Runs the interactive step that moves a block of table rows or columns. A marker follows the
 * cursor along the table's borders, and a click inserts the block at the marked border. The
 * handler passes in the block and a set of border coordinates from which the block's own borders
 * were already removed. While the prompt is open, the point monitor maps each cursor position into
 * the table's own coordinate frame, snaps it to the nearest border and stores that border's index
 * in _insertIndex. When the click is accepted, that stored index is converted back to a real table
 * index and passed to the insertion service. The marker is removed whether the prompt succeeds, is
 * cancelled or throws.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using ModPlusAPI;
using mpTableSort.Enums;
using mpTableSort.Graphics;
using mpTableSort.Models;
using mpTableSort.Services;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpTableSort.Managers
{
    /// <summary>
    /// Менеджер для управления процессом вставки строк или столбцов с индикатором
    /// </summary>
    public class InsertionModeManager
    {
        private readonly Triangle _grip;
        private readonly Table _table;
        private readonly (CellRange bRange, HashSet<CellRange>? ranges) _blockData;
        private readonly TableBorders _borders ;
        // Матрицы трансформации и индекс перемещения
        /// <summary>
        /// Матрица трансформации пользовательской системы координат в мировую
        /// </summary>
        private readonly Matrix3d _localToWorldMatrix;
        
        /// <summary>
        /// Матрица трансформации мировой системы координат в пользовательскую
        /// </summary>
        private readonly Matrix3d _worldToLocalMatrix;
        /// <summary>
        /// Nearest border found by the last cursor move; -1 means no cursor move has been seen yet.
        /// </summary>
        private int _insertIndex = -1;

        public InsertionModeManager(
            Table table,
            (CellRange bRange, HashSet<CellRange>? ranges) blockData,
            TableBorders borders)
        {
            // Column mode uses the unrotated marker; row mode turns it a quarter turn so it points
            // across the rows instead. Any other dimension stops construction with an error.
            switch (App.Settings.Dimension)
            {
                case TableDimension.Column:
                    _grip = new Triangle();
                    break;
                case TableDimension.Row:
                    _grip = new Triangle();
                    _grip.Rotation(Math.PI / 2);
                    break;
                default:
                    throw new InvalidOperationException(Language.GetItem("e1"));
            }
            
            _table = table;
            _blockData = blockData;
            _borders = borders;
            
            _localToWorldMatrix = CalculateLocalToWorldMatrix(_table);
            _worldToLocalMatrix = _localToWorldMatrix.Inverse();
            // The marker is oriented to the table's axes once; later calls only change its
            // position.
            _grip.TransformBy(_localToWorldMatrix);
        }

        /// <summary>
        /// Запускает режим перемещения
        /// </summary>
        public void Run()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var editor = doc.Editor;

            // The marker is added before the point monitor is attached, so the first cursor move
            // already has something to update.
            TransientManager.CurrentTransientManager
                .AddTransient(_grip, TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
            
            try
            {
                editor.PointMonitor += OnPointMonitor;

                var options = new PromptPointOptions(Language.GetItem("msg1"))
                {
                    AllowNone = true
                };

                // The clicked point itself is not used; insertion relies on the _insertIndex
                // stored by the last monitor event.
                var res = editor.GetPoint(options);
                if (res.Status == PromptStatus.OK)
                    PerformInsertion();
            }
            finally
            {
                editor.PointMonitor -= OnPointMonitor;
                TransientManager.CurrentTransientManager.EraseTransient(_grip, new IntegerCollection());
            }
        }

        private void PerformInsertion()
        {
            // Covers a click that came with no cursor move having been monitored first.
            if (_insertIndex < 0)
                return;

            if (App.Settings.Dimension == TableDimension.Column)
            {
                var tempIndex = ConvertColumnBorderIndexToTableIndex(_insertIndex, _blockData.bRange);
                TableInsertionService.InsertColumnsAt(_table, tempIndex, _blockData);
            }
            else
            {
                var tempIndex = ConvertRowBorderIndexToTableIndex(_insertIndex, _blockData.bRange);
                TableInsertionService.InsertRowsAt(_table, tempIndex, _blockData);
            }
        }


        /// <summary>
        /// Конвертирует индекс границы обратно в индекс для таблицы после вычисления
        /// </summary>
        /// <returns>
        /// Converted index on row table
        /// </returns>
        private static int ConvertRowBorderIndexToTableIndex(int borderIndex, CellRange sourceRange)
        {
            // The borders of the moved block were excluded from the border list, so indices at or
            // after the block must be shifted back up. Example: TopRow 3, BottomRow 5 gives a
            // count of 2, so border 2 stays 2 and border 3 becomes 5.
            var sourceRowCount = sourceRange.BottomRow - sourceRange.TopRow;
            if (sourceRowCount <= 0)
                return borderIndex; // Нет содержимого блока для вычисления

            if (borderIndex < sourceRange.TopRow)
                return borderIndex;

            return borderIndex + sourceRowCount;
        }

        /// <summary>
        /// Конвертирует индекс границы обратно в индекс для таблицы после вычисления
        /// </summary>
        /// <returns>
        /// Converted index on column table
        /// </returns>
        private static int ConvertColumnBorderIndexToTableIndex(int borderIndex, CellRange sourceRange)
        {
            // Same shift as for rows: with LeftColumn 1 and RightColumn 4, border 0 stays 0 and
            // border 1 becomes 4.
            var sourceColumnCount = sourceRange.RightColumn - sourceRange.LeftColumn;
            if (sourceColumnCount <= 0)
                return borderIndex;

            if (borderIndex < sourceRange.LeftColumn)
                return borderIndex;
            
            return borderIndex + sourceColumnCount;
        }

        private Matrix3d CalculateLocalToWorldMatrix(Table table)
        {
            // Пользовательская система координат
            var localXAxis = table.Direction.GetNormal();
            // The local Y axis is Z crossed with X, which gives a right-handed frame in the
            // table's plane.
            var localZAxis = table.Normal.GetNormal();
            var localYAxis = localZAxis.CrossProduct(localXAxis).GetNormal();

            // Проверка валидности системы координат
            if (localYAxis.Length < Tolerance.Global.EqualPoint)
            {
                // ПСК совпадает с мировой
                localYAxis = localXAxis.CrossProduct(localZAxis).GetNormal();
            }
            
            // Матрица трансформации в мировую систему
            return Matrix3d.AlignCoordinateSystem(
                Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                table.Position, localXAxis, localYAxis, localZAxis);
        }

        /// <summary>
        /// Конвертирует точку из мировых координат в пользовательские
        /// </summary>
        private Point3d WorldToLocal(Point3d worldPoint) => worldPoint.TransformBy(_worldToLocalMatrix);

        /// <summary>
        /// Конвертирует точку из пользовательских координат в мировые
        /// </summary>
        private Point3d LocalToWorld(Point3d localPoint) => localPoint.TransformBy(_localToWorldMatrix);
        
        /// <summary>
        /// RawPoint is the cursor position before any object snap. It is moved into table-local
        /// coordinates so that its X and Y can be compared directly with the border coordinates.
        /// </summary>
        private void OnPointMonitor(object sender, PointMonitorEventArgs e)
        {
            var localPoint = WorldToLocal(e.Context.RawPoint);
            if (App.Settings.Dimension == TableDimension.Column)
            {
                UpdateColumnInsertionPosition(localPoint);
            }
            else
            {
                UpdateRowInsertionPosition(localPoint);
            }
        }

        private void UpdateRowInsertionPosition(Point3d cursor)
        {
            // The marker position is computed in table-local space, so it is converted back to
            // world coordinates before it is shown.
            int targetYBorder = InsertionPositionFinder.FindNearestBorder(_borders.RowBordersY, cursor.Y);
            var snapPosition = InsertionPositionFinder.CalculateRowMarkerPosition(targetYBorder, _borders);

            _insertIndex = targetYBorder;
            _grip.ShowAt(LocalToWorld(snapPosition));
        }

        private void UpdateColumnInsertionPosition(Point3d cursor)
        {
            int targetXBorder = InsertionPositionFinder.FindNearestBorder(_borders.ColumnBordersX, cursor.X);
            var snapPosition = InsertionPositionFinder.CalculateColumnMarkerPosition(targetXBorder, _borders);

            _insertIndex = targetXBorder;
            _grip.ShowAt(LocalToWorld(snapPosition));
        }
    }
}
