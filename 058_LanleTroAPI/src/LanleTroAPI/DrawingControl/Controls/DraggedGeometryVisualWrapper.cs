using System.Windows.Media;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Controls
{
    /// <summary>
    /// Visual для предоставления нормального режима рисования и адекватного выполнения OnRender
    /// </summary>
    public class DraggedGeometryVisualWrapper : DrawingVisual
    {
        /// <summary>
        /// Визуальный элемент для предоставления нормального режима рисования и адекватного выполнения OnRender
        /// </summary>
        /// <param name="owner">Основной контрол</param>
        public DraggedGeometryVisualWrapper(DrawingControl owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Основной контрол
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Рисование
        /// </summary>
        /// <param name="draggedGeom">Перетаскиваемое</param>
        public void Draw(IGeometry draggedGeom)
        {
            // The content is reopened and replaced on every call, so whatever was drawn before is
            // cleared.
            using (var dc = RenderOpen())
            {
                // Returning inside the using block still closes the context, leaving the visual
                // empty when nothing is being dragged.
                if (draggedGeom == null)
                    return;
                // The owner control serves as both of the first two arguments the geometry's Draw
                // expects.
                draggedGeom.Draw(Owner, Owner, dc);
            }
        }
    }
}
