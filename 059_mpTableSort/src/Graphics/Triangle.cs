/*
 * Draws a small filled triangle as an AutoCAD transient graphic that marks a point on screen
 * without adding anything to the drawing. A caller sets its orientation once, with Rotation and
 * TransformBy, and then moves it with ShowAt. Each of these setters stores its value and asks the
 * transient manager to redraw the marker. At draw time the triangle is scaled by the current view
 * height, so it keeps roughly the same on-screen size at any zoom level, and it is placed so that
 * its tip sits exactly on the requested point.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.DatabaseServices;

namespace mpTableSort.Graphics
{
    /// <summary>
    /// Класс для отрисовки временного графического объекта (треугольник)
    /// </summary>
    public class Triangle : Transient
    {
        private const string ViewSize = "VIEWSIZE";
        /// <summary>
        /// Fraction of the view height used as the scale factor, so a view 100 units tall draws the
        /// unit shape at 7 units.
        /// </summary>
        private const double BaseSize = 0.07;
        
        private Point3d _worldPosition;
        private bool _isVisible;
        private readonly Point3d[] _triangleApexes;
        private Matrix3d _rotationMatrix;
        private Matrix3d _transformMatrix;
        private short _colorIndex;
        
        /// <summary>
        /// Создает новый временный графический объект типа Треугольник
        /// </summary>
        public Triangle(short colorIndex = 1)
        {
            _worldPosition = Point3d.Origin;
            _colorIndex = colorIndex;
            _isVisible = true;
            // Unit shape with the tip at the origin and the base 1.15 above it; the fourth point,
            // at one third of the height, is the centroid and serves only as the base point for
            // scaling.
            _triangleApexes = new[]
            {
                new Point3d(0.5, 1.15, 0),
                new Point3d(-0.5, 1.15, 0),
                new Point3d(0, 0, 0),
                new Point3d(0, 1.15 / 3, 0),
            };
            _rotationMatrix = Matrix3d.Identity;
            _transformMatrix = Matrix3d.Identity;
        }

        /// <summary>
        /// Отображает треугольник в указанной точке
        /// </summary>
        public void ShowAt(Point3d worldPos)
        {
            _worldPosition = worldPos;
            _isVisible = true;
            UpdateDisplay();
        }

        /// <summary>
        /// Трансформирует экземпляр треугольника с использованием матрицы совмещения координат
        /// </summary>
        /// <param name="transform"></param>
        public void TransformBy(Matrix3d transform)
        {
            _transformMatrix = transform;
            UpdateDisplay();
        }

        /// <summary>
        /// Вращает экземпляр треугольника в пространстве модели
        /// </summary>
        /// <param name="rotation"></param>
        public void Rotation(double rotation)
        {
            _rotationMatrix = Matrix3d.Rotation(rotation, Vector3d.ZAxis, Point3d.Origin);
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            TransientManager.CurrentTransientManager.UpdateTransient(this, new IntegerCollection());
        }
        
        /// <summary>
        /// Sets the ACI color and a 0.40 mm line weight, and reports the object as an entity.
        /// </summary>
        protected override int SubSetAttributes(DrawableTraits traits)
        {
            traits.Color = _colorIndex;
            traits.LineWeight = LineWeight.LineWeight040;
            return (int)DrawableAttributes.IsAnEntity;
        }

        protected override bool SubWorldDraw(WorldDraw wd)
        {
            // Returning false while visible tells AutoCAD to call SubViewportDraw, which is needed
            // because the size depends on each view's VIEWSIZE.
            return !_isVisible;
        }

        protected override void SubViewportDraw(ViewportDraw vd)
        {
            var viewScale = GetViewScale();
            var transform = _rotationMatrix.PostMultiplyBy(_transformMatrix);
            // Subtracting the scaled, transformed tip cancels any translation in the transform, so
            // only the rotation and axes take effect and the tip lands on _worldPosition.
            var offset = _worldPosition - _triangleApexes[2].ScaleBy(BaseSize * viewScale, _triangleApexes[3]).TransformBy(transform);
            
            var p1 = _triangleApexes[0].ScaleBy(BaseSize * viewScale, _triangleApexes[3]).TransformBy(transform) + offset;
            var p2 = _triangleApexes[1].ScaleBy(BaseSize * viewScale, _triangleApexes[3]).TransformBy(transform) + offset;
            var p3 = _triangleApexes[2].ScaleBy(BaseSize * viewScale, _triangleApexes[3]).TransformBy(transform) + offset;
            
            vd.SubEntityTraits.Color = _colorIndex;
            vd.SubEntityTraits.FillType = FillType.FillAlways;
            // The Solid gives the filled face and Polygon the outline; the Solid is disposed once
            // drawing ends.
            using (var sol = new Solid(p1, p2, p3))
            {
                sol.Color = Color.FromColorIndex(ColorMethod.ByAci, _colorIndex);
                vd.Geometry.Draw(sol);
                vd.Geometry.Polygon(new Point3dCollection(new[] { p1, p2, p3 }));
            }
        }

        private static double GetViewScale()
        {
            return (double)Application.GetSystemVariable(ViewSize);
        }
    }
}
