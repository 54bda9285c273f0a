// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): drawables, the world and viewport drawing of jigs and transients, and the transient manager (they draw into lists here).
#if NANOCAD
namespace Teigha.GraphicsInterface
#else
namespace Autodesk.AutoCAD.GraphicsInterface
#endif
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
#if NANOCAD
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
#endif

    [Flags]
    public enum DrawableAttributes
    {
        None = 0,
        IsAnEntity = 1,
        RegenTypeDependentGeometry = 2,
        ViewDependentViewportDraw = 4,
    }

    public enum FillType
    {
        FillAlways = 1,
        FillNever = 2,
    }

    public enum TransientDrawingMode
    {
        DirectShortTerm = 0,
        Highlight = 1,
        DirectTopmost = 2,
        Main = 3,
        Contrast = 4,
        Subtract = 5,
    }

    /// <summary>Something that can be drawn: entities, jigs' previews, transients.</summary>
    public abstract class Drawable : RXObject
    {
        public virtual ObjectId Id => ObjectId.Null;

        public virtual bool IsPersistent => false;

        public bool WorldDraw(WorldDraw wd) => SubWorldDraw(wd);

        public void ViewportDraw(ViewportDraw vd) => SubViewportDraw(vd);

        protected virtual int SubSetAttributes(DrawableTraits traits) => 0;

        protected virtual bool SubWorldDraw(WorldDraw wd) => true;

        protected virtual void SubViewportDraw(ViewportDraw vd)
        {
        }

        internal int SetAttributes(DrawableTraits traits) => SubSetAttributes(traits);

        /// <summary>Draws the drawable: world drawing, then viewport drawing when world drawing asks for it.</summary>
        internal void DrawInto(WorldGeometry geometry)
        {
            var traits = new SubEntityTraits();
            SetAttributes(traits);
            if (!SubWorldDraw(new WorldDraw(geometry, traits)))
                SubViewportDraw(new ViewportDraw(geometry, traits));
        }
    }

    /// <summary>A drawable shown only on screen (not in the drawing).</summary>
    public abstract class Transient : Drawable
    {
    }

    public class DrawableTraits
    {
        public short Color { get; set; }

        public LineWeight LineWeight { get; set; }

        public FillType FillType { get; set; } = FillType.FillNever;

        public ObjectId Layer { get; set; }

        public ObjectId LineType { get; set; }

        public double LineTypeScale { get; set; } = 1;

        public double Thickness { get; set; }
    }

    public class SubEntityTraits : DrawableTraits
    {
    }

    /// <summary>What was drawn: drawables, polygons, polylines and circles, in order.</summary>
    public class WorldGeometry
    {
        internal List<object> Drawn { get; } = new List<object>();

        public bool Draw(Drawable value)
        {
            Drawn.Add(value);
            return true;
        }

        public bool Polygon(Point3dCollection points)
        {
            Drawn.Add(points.Cast<Point3d>().ToArray());
            return true;
        }

        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker)
        {
            Drawn.Add(points.Cast<Point3d>().ToArray());
            return true;
        }

        public bool WorldLine(Point3d startPoint, Point3d endPoint)
        {
            Drawn.Add(new[] { startPoint, endPoint });
            return true;
        }

        public bool Circle(Point3d center, double radius, Vector3d normal)
        {
            Drawn.Add(new Circle(center, normal, radius));
            return true;
        }

        public bool Text(Point3d position, Vector3d normal, Vector3d direction, double height, double width, double oblique, string message)
        {
            Drawn.Add(message);
            return true;
        }

        public void PushModelTransform(Matrix3d matrix)
        {
        }

        public void PopModelTransform()
        {
        }
    }

    public class ViewportGeometry : WorldGeometry
    {
    }

    public enum RegenType
    {
        StandardDisplay = 2,
        HideOrShadeCommand = 3,
        RenderCommand = 4,
    }

    /// <summary>The drawing context of a world drawing.</summary>
    public class WorldDraw
    {
        internal WorldDraw(WorldGeometry geometry, SubEntityTraits traits)
        {
            Geometry = geometry;
            SubEntityTraits = traits;
        }

        public WorldGeometry Geometry { get; }

        public SubEntityTraits SubEntityTraits { get; }

        public RegenType RegenType => RegenType.StandardDisplay;

        public bool RegenAbort => false;

        public bool IsDragging => true;
    }

    /// <summary>The drawing context of a viewport drawing.</summary>
    public class ViewportDraw
    {
        internal ViewportDraw(WorldGeometry geometry, SubEntityTraits traits)
        {
            Geometry = geometry;
            SubEntityTraits = traits;
        }

        public WorldGeometry Geometry { get; }

        public SubEntityTraits SubEntityTraits { get; }

        public ViewportInfo Viewport { get; } = new ViewportInfo();

        public class ViewportInfo
        {
            public Vector3d ViewDirection => Vector3d.ZAxis;

            public Point3d CameraTarget => Point3d.Origin;
        }
    }

    /// <summary>Shows drawables on screen outside the drawing; keeps them in a list here (each drawn into its geometry on add and update).</summary>
    public class TransientManager
    {
        private static readonly TransientManager Current = new TransientManager();

        private readonly List<(Drawable Drawable, TransientDrawingMode Mode, int SubDrawingMode)> _transients =
            new List<(Drawable, TransientDrawingMode, int)>();

        public static TransientManager CurrentTransientManager => Current;

        /// <summary>The drawables shown now.</summary>
        public IReadOnlyList<Drawable> Transients => _transients.Select(t => t.Drawable).ToList();

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            _transients.Add((drawable, mode, subDrawingMode));
            drawable.DrawInto(new WorldGeometry());
            return true;
        }

        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) =>
            _transients.RemoveAll(t => ReferenceEquals(t.Drawable, drawable)) > 0;

        public void EraseTransients(TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers) =>
            _transients.RemoveAll(t => t.Mode == mode && t.SubDrawingMode == subDrawingMode);

        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
            if (_transients.Any(t => ReferenceEquals(t.Drawable, drawable)))
                drawable.DrawInto(new WorldGeometry());
        }
    }
}
