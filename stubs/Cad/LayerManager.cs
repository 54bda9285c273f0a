// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): layer filters and layer groups of a drawing.
#if NANOCAD
namespace Teigha.LayerManager
#else
namespace Autodesk.AutoCAD.LayerManager
#endif
{
    using System.Collections.Generic;
    using System.Linq;
#if NANOCAD
    using Teigha.DatabaseServices;
#else
    using Autodesk.AutoCAD.DatabaseServices;
#endif

    /// <summary>The tree of layer filters of a drawing; a drawing hands out a copy, changed copies are assigned back.</summary>
    public class LayerFilterTree
    {
        public LayerFilterTree()
            : this(new LayerFilter { Name = "All" })
        {
        }

        public LayerFilterTree(LayerFilter root)
        {
            Root = root;
        }

        public LayerFilter Root { get; }

        public LayerFilter Current { get; set; }

        internal LayerFilterTree Copy() => new LayerFilterTree(Root.Copy());
    }

    public class LayerFilter
    {
        public string Name { get; set; } = string.Empty;

        public string FilterExpression { get; set; } = string.Empty;

        public LayerFilterCollection NestedFilters { get; private set; } = new LayerFilterCollection();

        public LayerFilter Parent { get; internal set; }

        public virtual bool IsIdFilter => false;

        public bool AllowNested => true;

        internal virtual LayerFilter Copy()
        {
            var c = (LayerFilter)MemberwiseClone();
            c.NestedFilters = new LayerFilterCollection();
            foreach (var n in NestedFilters)
                c.NestedFilters.Add(n.Copy());
            return c;
        }
    }

    /// <summary>A group of named layers.</summary>
    public class LayerGroup : LayerFilter
    {
        public ObjectIdCollection LayerIds { get; private set; } = new ObjectIdCollection();

        public override bool IsIdFilter => true;

        internal override LayerFilter Copy()
        {
            var c = (LayerGroup)base.Copy();
            c.LayerIds = new ObjectIdCollection(LayerIds.Cast<ObjectId>());
            return c;
        }
    }

    public class LayerFilterCollection : List<LayerFilter>
    {
    }
}
#if NANOCAD
namespace Teigha.DatabaseServices
#else
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
#if NANOCAD
    using Teigha.LayerManager;
#else
    using Autodesk.AutoCAD.LayerManager;
#endif

    public partial class Database
    {
        private LayerFilterTree _layerFilters = new LayerFilterTree();

        /// <summary>A copy of the drawing's layer filters; assign a changed copy back.</summary>
        public LayerFilterTree LayerFilters
        {
            get => _layerFilters.Copy();
            set => _layerFilters = value?.Copy() ?? new LayerFilterTree();
        }
    }
}
