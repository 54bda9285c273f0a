using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;
using pelteTra.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using pelteTra.Utils;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ModPlusAPI.Windows;

namespace pelteTra
{
    /// <summary>
    /// Построение мультивыноски
    /// </summary>
    public static partial class LeaderBuilder
    {
        /// <summary>
        /// Установка длин полок мультивыноски.
        /// </summary>
        /// <param name="mLeader">Мультивыноска.</param>
        /// <param name="clusters">Кластеры выносок.</param>
        /// <param name="rotation">Поворот линии формата.</param>
        /// <param name="textMinX">Координата X начала блока текста в локальных координатах.</param>
        /// <param name="textMaxX">Координата X конца блока текста в локальных координатах.</param>
        private static void SetShelfLengths(MLeader mLeader,
            List<(Point3d, int, bool)> clusters,
            double rotation, double textMinX, double textMaxX)
        {
            // Dogleg is switched on before any lengths are set, then turned off at the end if
            // every shelf came out effectively zero.
            mLeader.EnableDogleg = true;
            bool shelfLengthSet = false;
            foreach (var cluster in clusters)
            {
                Point3d pointWithArrow = cluster.Item1;
                int leaderIndex = cluster.Item2;
                bool isLeftSide = cluster.Item3;

                Point2d localPoint = GeometryUtils.ToLocal(pointWithArrow, rotation);
                var pointX = localPoint.X;
                var shelfLength = isLeftSide ? textMinX - pointX : pointX - textMaxX;
                // The landing gap is taken off so that gap plus shelf reach the text edge. A point
                // on the text side of the edge gives a negative value, clamped to zero.
                var length = Math.Max(0.0, shelfLength - mLeader.LandingGap);
                mLeader.SetDoglegLength(leaderIndex, length);
                // The 1e-9 tolerance keeps rounding noise from counting as a real shelf.
                shelfLengthSet |= length > 1e-9;
            }

            mLeader.EnableDogleg = shelfLengthSet;
        }
        
        /// <summary>
        /// Установка блока стрелки.
        /// </summary>
        /// <param name="mLeader">Мультивыноска.</param>
        /// <param name="lines">Список линий.</param>
        /// <param name="isSourceSizeUsed">Использовать размер стрелки исходной выноски.</param>
        private static void SetArrow(MLeader mLeader, List<LeaderLine> lines, bool isSourceSizeUsed)
        {
            // Only the first line with an arrow name is used, so lines with different arrows all
            // get that one.
            var lineWithArrow = lines.FirstOrDefault(l => l.ArrowBlockName != null);
            if (lineWithArrow == null) 
                return;
            mLeader.ArrowSymbolId = GetArrowBlockId(lineWithArrow.ArrowBlockName);
            // A missing or non-positive size keeps the multileader's current arrow size.
            if (isSourceSizeUsed && lineWithArrow.ArrowSize > 0)
                mLeader.ArrowSize = lineWithArrow.ArrowSize.Value;
        }

        /// <summary>
        /// Получает ObjectId стрелки по имени блока.
        /// </summary>
        /// <param name="name"> Имя блока </param>
        /// <returns></returns>
        private static ObjectId GetArrowBlockId(string name)
        {
            // An empty name returns ObjectId.Null without opening the block table.
            if (name == "")
                return ObjectId.Null;
            Database db = AcApp.DocumentManager.MdiActiveDocument.Database;
            // A top transaction must already be open, since nothing here starts one.
            Transaction tr = db.TransactionManager.TopTransaction;
            // Открываем таблицу блоков
            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            // Проверяем есть ли блок в таблице
            if (!bt.Has(name))
            {
                // Если блока нет, загружаем его через системную переменную DIMBLK
                // Сохраняем назначение текущей стрелки
                var dimblkDefault = (string)AcApp.GetSystemVariable("DIMBLK");
                // Присваиваем переменой нужное значение
                AcApp.SetSystemVariable("DIMBLK", name);
                // Присваиваем переменой значение ранее указанной стрелки
                AcApp.SetSystemVariable("DIMBLK", string.IsNullOrEmpty(dimblkDefault) ? "." : dimblkDefault);
            }
            // The table is checked again because loading may not have added the block; in that
            // case ObjectId.Null is returned.
            return bt.Has(name) ? bt[name] : ObjectId.Null;
        }
    }
}
