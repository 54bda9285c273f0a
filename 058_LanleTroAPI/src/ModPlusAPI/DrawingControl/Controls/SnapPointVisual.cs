using System.Windows;
using System.Windows.Media;

namespace ModPlusAPI.DrawingControl.Controls
{
    /// <summary>
    /// Visual найденной точки привязки
    /// </summary>
    public class SnapPointVisual : DrawingVisual
    {
        /// <summary>
        /// Визуальный элемент точки привязки
        /// </summary>
        /// <param name="owner">Основной контрол</param>
        public SnapPointVisual(DrawingControl owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Основной контрол
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Рисование: контур квадрата размером SnapDisplaySize пикселей вокруг точки привязки
        /// </summary>
        /// <param name="globalSnapPnt">Точка привязки в координатах чертежа</param>
        /// <param name="bDraw">False - привязка не показывается</param>
        public void Draw(Point globalSnapPnt, bool bDraw)
        {
            // The content is replaced on every call, so a hidden snap clears the old marker.
            using (var dc = RenderOpen())
            {
                if (!bDraw || Owner == null)
                    return;

                var localPnt = Owner.GetLocalPoint(globalSnapPnt);
                var halfSize = Owner.SnapDisplaySize / 2;
                var pen = new Pen(new SolidColorBrush(Owner.SnapDisplayColor), Owner.SnapDisplayThickness);
                dc.DrawRectangle(
                    null,
                    pen,
                    new Rect(localPnt.X - halfSize, localPnt.Y - halfSize, Owner.SnapDisplaySize, Owner.SnapDisplaySize));
            }
        }
    }
}
