using System.Windows;
using System.Windows.Media;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Controls
{
    /// <summary>
    /// Visual ручки выделенной геометрии: рисует ручку и передает геометрии ее новое положение
    /// </summary>
    public class GripVisualWrapper : DrawingVisual
    {
        private readonly DrawingDocument _document;

        /// <summary>
        /// Визуальный элемент ручки
        /// </summary>
        /// <param name="owner">Основной контрол</param>
        /// <param name="document">Документ с чертежом</param>
        /// <param name="geometry">Геометрия, которой принадлежит ручка</param>
        /// <param name="gripInfo">Ручка</param>
        public GripVisualWrapper(DrawingControl owner, DrawingDocument document, IGeometry geometry, IGeometryGripPoint gripInfo)
        {
            Owner = owner;
            _document = document;
            Geometry = geometry;
            GripInfo = gripInfo;
        }

        /// <summary>
        /// Основной контрол
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Геометрия, которой принадлежит ручка
        /// </summary>
        public IGeometry Geometry { get; }

        /// <summary>
        /// Ручка
        /// </summary>
        public IGeometryGripPoint GripInfo { get; }

        /// <summary>
        /// Переместить ручку в точку
        /// </summary>
        /// <param name="globalPnt">Точка в координатах чертежа</param>
        /// <param name="geomUnderPnt">Геометрия в точке, к которой привязывается ручка</param>
        /// <returns>True, если геометрия приняла новое положение ручки</returns>
        public bool SetGripPoint(Point globalPnt, IGeometry geomUnderPnt)
        {
            if (Geometry == null || GripInfo == null)
                return false;

            // The document keeps the point inside the drawing limits.
            return Geometry.SetGripPoint(GripInfo, globalPnt, _document, geomUnderPnt);
        }

        /// <summary>
        /// Рисование: квадрат размером GripSize пикселей в текущем положении ручки
        /// </summary>
        public void Draw()
        {
            using (var dc = RenderOpen())
            {
                if (Owner == null || !TryGetGripPoint(out var globalPnt))
                    return;

                var localPnt = Owner.GetLocalPoint(globalPnt);
                var halfSize = Owner.GripSize / 2;
                var pen = new Pen(new SolidColorBrush(Owner.GripBorderColor), Owner.GripBorderThickness);
                dc.DrawRectangle(
                    new SolidColorBrush(Owner.GripFillColor),
                    pen,
                    new Rect(localPnt.X - halfSize, localPnt.Y - halfSize, Owner.GripSize, Owner.GripSize));
            }
        }

        /// <summary>
        /// The geometry builds new grip keys on every call, so the grip is found by owner GUID and
        /// index. The point is read anew, so the grip follows the geometry as it changes.
        /// </summary>
        private bool TryGetGripPoint(out Point globalPnt)
        {
            globalPnt = new Point();
            if (Geometry == null || GripInfo == null)
                return false;

            var gripPoints = Geometry.GetGripPoints();
            if (gripPoints == null)
                return false;

            foreach (var gripPoint in gripPoints)
            {
                if (gripPoint.Key == null)
                    continue;
                if (gripPoint.Key.GeometryGuid == GripInfo.GeometryGuid && gripPoint.Key.GripIndex == GripInfo.GripIndex)
                {
                    globalPnt = gripPoint.Value;
                    return true;
                }
            }

            return false;
        }
    }
}
