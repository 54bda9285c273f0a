/*
 * Holds a drawing's geometry and its current selection as two observable collections, and keeps
 * both in step with the geometry objects they contain. The constructor wires change handlers that
 * attach to each added geometry's PropertyChanged event, including composite children. The same
 * handlers copy selection membership into each item's IsSelected flag and strip dependencies on
 * removed geometry. Property changes on initialized geometry are passed to
 * RelationsCore.OnGeometryChanged along with a snapshot of the whole collection. An optional limit
 * rectangle from (0,0) to (Width,Height) gates point tests, clamps selection moves and sets each
 * geometry's PlacementInAreaState. Dependency helpers collect geometry that depends on a given
 * set, directly or through a chain, and rebuild relations between clones from an old-to-new map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using ModPlusAPI.DrawingControl.Enums;
using ModPlusAPI.DrawingControl.Geometry;
using ModPlusAPI.DrawingControl.Interfaces;
using ModPlusAPI.DrawingControl.Relations;

namespace ModPlusAPI.DrawingControl
{
    public class DrawingDocument : IDrawingInfo
    {
        #region Fields
        /// <summary>
        /// Width and Height treat any two values closer than this as equal, and they treat a
        /// magnitude below it as zero.
        /// </summary>
        private const double _tolerance = 0.001;
        private bool _isLimited;
        /// <summary>
        /// Both sizes start at 100 and matter only while IsLimited is true; they then bound the
        /// area from (0,0) to (Width,Height).
        /// </summary>
        private double _width = 100;
        private double _height = 100;
        private bool _isInCommand = false;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Created once and never replaced; the constructor subscribes to its CollectionChanged, so
        /// the handlers depend on the instance staying the same.
        /// </summary>
        public ObservableCollection<IGeometry> GeometryCollection { get; } = new ObservableCollection<IGeometry>();

        /// <summary>
        /// Membership here is copied into each geometry's IsSelected flag by
        /// Selection_CollectionChanged, so items should be added and removed through this
        /// collection rather than by setting the flag.
        /// </summary>
        public ObservableCollection<IGeometry> Selection { get; } = new ObservableCollection<IGeometry>();

        /// <summary>Информация о том, что чертеж ограничен</summary>
        public bool IsLimited
        {
            get { return _isLimited; }

            set
            {
                if (value == _isLimited)
                    return;

                _isLimited = value;

                // Uninitialized geometry is purged before placement is recomputed, so items about
                // to be removed are never evaluated against the new limits.
                if (_isLimited)
                    DeleteNonInitializedGeometry();

                // Turning the limit off sets every geometry to Inside; turning it on measures each
                // one against the Width by Height rectangle.
                _UpdateGeometryPlacementInAreaState();

                NotifyPropertyChanged(() => IsLimited);
            }
        }

        /// <summary>Во время выполнения какой-либо команды</summary>
        public bool IsInCommand
        {
            get { return _isInCommand; }

            set
            {
                if (value == _isInCommand)
                    return;

                // A plain flag with change notification; nothing else in this class reads it.
                _isInCommand = value;
                NotifyPropertyChanged(() => IsInCommand);
            }
        }

        #region IDrawingInfo

        /// <summary>Ширина чертежа.</summary>
        public double Width
        {
            get { return _width; }

            set
            {
                // A new value within 0.001 of the current one is ignored and raises no
                // notification.
                if ((Math.Abs(value - _width) < _tolerance))
                    return;

                _width = value;

                // A near-zero width is stored as 1. For example, setting 0.0005 while the width is
                // 100 passes the first check but ends as 1. Negative values are stored unchanged.
                if (Math.Abs(_width) < _tolerance)
                    _width = 1;

                // Each geometry's placement state is recomputed against the new size before
                // listeners are told.
                _UpdateGeometryPlacementInAreaState();
                NotifyPropertyChanged(() => Width);
            }
        }

        /// <summary>Высота чертежа.</summary>
        public double Height
        {
            get { return _height; }

            set
            {
                if ((Math.Abs(value - _height) < _tolerance))
                    return;

                _height = value;

                // As with Width, a near-zero height is stored as 1 so the limit rectangle never
                // collapses to a line.
                if (Math.Abs(_height) < _tolerance)
                    _height = 1;

                _UpdateGeometryPlacementInAreaState();
                NotifyPropertyChanged(() => Height);
            }
        }

        /// <summary>Координаты левой нижней точки чертежа.</summary>
        public Point BotLeftDrawingPoint
        {
            get
            {
                // While limited, the drawing starts at the origin; otherwise infinite corners make
                // every comparison against them pass.
                if (IsLimited)
                    return new Point(0, 0);

                return new Point(double.NegativeInfinity, double.NegativeInfinity);
            }
        }

        /// <summary>Координаты правой верхней точки чертежа.</summary>
        public Point TopRightDrawingPoint
        {
            get
            {
                // The upper corner follows Width and Height, so resizing moves this bound at once.
                if (IsLimited)
                    return new Point(Width, Height);

                return new Point(double.PositiveInfinity, double.PositiveInfinity);
            }
        }
        #endregion IDrawingInfo

        /// <summary>
        /// Builds a new list on every read, holding the selected items whose IsInitialized is
        /// false; callers can change Selection while looping over the result.
        /// </summary>
        public List<IGeometry> NonIntializedSelectionGeom
        {
            get
            {
                var resultList = new List<IGeometry>();

                foreach (var s in Selection)
                {
                    if (s == null)
                        continue;

                    if (!s.IsInitialized)
                        resultList.Add(s);
                }
                return resultList;
            }
        }
        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only by ZoomAllRequest; the document holds no view state, and a subscriber does
        /// the zooming.
        /// </summary>
        public event EventHandler OnZoomAllRequest;
        #endregion Events

        #region Constructor
        /// <summary>конструктор</summary>
        public DrawingDocument()
        {
            // Without these two subscriptions, geometry changes would not reach RelationsCore, and
            // IsSelected flags would drift from Selection.
            GeometryCollection.CollectionChanged += OnGeometryCollectionChanged_EventHandler;
            Selection.CollectionChanged += Selection_CollectionChanged;
        }
        #endregion Constructor

        #region Methods
        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> projection)
        {
            // The lambda body must be a plain member access such as () => Width; any other
            // expression fails this cast with InvalidCastException.
            var memberExpr = (MemberExpression)projection.Body;
            NotifyPropertyChanged(memberExpr.Member.Name);
        }

        protected void NotifyPropertyChanged(string strPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>Вызывает во время добавления/удаления объекта из коллекции геометрии</summary>
        private void OnGeometryCollectionChanged_EventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (GeometryCollection != null)
                {
                    foreach (var geometry in GeometryCollection)
                    {
                        if (geometry == null)
                            continue;
                        _SubscribePropertyChangedHandler(geometry, false);
                    }
                }
            }

            // Each remaining geometry drops its dependency on every removed item, so no relation
            // keeps pointing at geometry that has left the document. The handler detach for the
            // removed item runs inside this same loop.
            if (e.OldItems != null)
            {
                foreach (var g in GeometryCollection)
                {
                    if (g == null)
                        continue;

                    foreach (IGeometry geometry in e.OldItems)
                    {
                        if (geometry == null)
                            continue;
                        g.RemoveDependency(geometry);
                        _SubscribePropertyChangedHandler(geometry, false);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (IGeometry geometry in e.NewItems)
                {
                    if (geometry == null)
                        continue;
                    // Added items, and through recursion their composite children, start reporting
                    // property changes to Geometry_PropertyChanged.
                    _SubscribePropertyChangedHandler(geometry, true);
                }
            }

            NotifyPropertyChanged(() => GeometryCollection);
        }

        private void _SubscribePropertyChangedHandler(IGeometry geom, bool bAdd)
        {
            if (geom == null)
                return;

            if (bAdd)
                geom.PropertyChanged += Geometry_PropertyChanged;
            else
                geom.PropertyChanged -= Geometry_PropertyChanged;

            // The recursion reaches children of composites at any depth, so a change inside a
            // group is reported as well as a change to the group itself.
            var composite = geom.CompositeGeometry;
            if (composite != null)
            {
                foreach (var children in composite.Children)
                {
                    if (children == null)
                        continue;
                    _SubscribePropertyChangedHandler(children, bAdd);
                }
            }
        }

        private void Selection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no OldItems, so the IsSelected flag is cleared on every geometry in
            // the document instead.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (GeometryCollection != null)
                {
                    foreach (var geometry in GeometryCollection)
                    {
                        if (geometry == null)
                            continue;

                        geometry.IsSelected = false;
                    }
                }
            }

            // Removed items are deselected before new ones are selected; if the same item is in
            // both lists, it ends up selected.
            if (e.OldItems != null)
            {
                foreach (IGeometry geometry in e.OldItems)
                {
                    if (geometry == null)
                        continue;

                    geometry.IsSelected = false;
                }
            }

            if (e.NewItems != null)
            {
                foreach (IGeometry geometry in e.NewItems)
                {
                    if (geometry == null)
                        continue;

                    geometry.IsSelected = true;
                }
            }

            NotifyPropertyChanged(() => Selection);
        }

        private void Geometry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IGeometry geom))
                return;

            // Geometry that is still being built is ignored; it neither changes the selection nor
            // triggers relation updates.
            if (!geom.IsInitialized)
                return;

            // When an item stops being selectable, it is dropped from Selection; the Selection
            // handler then clears its IsSelected flag.
            if (BaseGeometry.PropCanBeSelected == e.PropertyName)
            {
                if (!geom.CanBeSelected)
                    Selection.Remove(geom);
            }

            // вызываем событие обновления
            RelationsCore.OnGeometryChanged(GeometryCollection.ToList(), geom);
        }

        public void ZoomAllRequest()
        {
            OnZoomAllRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Добавляет новую геометрию в чертеж</summary>
        public bool AddNewGeometry(IGeometry newGeom, bool bSelectNewGeom = false)
        {
            if (newGeom == null)
                return false;

            // Any geometry still not initialized is deleted first, so an unfinished object does
            // not stay alongside the new one.
            DeleteNonInitializedGeometry();

            GeometryCollection.Add(newGeom);

            if (bSelectNewGeom)
            {
                // With bSelectNewGeom set, the new geometry replaces the whole selection;
                // otherwise the selection is left as it is.
                Selection.Clear();
                Selection.Add(newGeom);
            }

            return true;
        }

        /// <summary>Удалить выбранную геометрию</summary>
        public void DeleteSelectedGeometry()
        {
            // Each selected item is removed from GeometryCollection, which also strips the
            // dependencies that other geometry holds on it.
            foreach (var item in Selection)
            {
                if (item == null)
                    continue;

                var geomCol = GeometryCollection;
                geomCol?.Remove(item);
            }

            // Clearing raises a Reset, which sets IsSelected to false on all remaining geometry.
            Selection.Clear();
        }

        public bool IsPointInsideDrawing(Point globalPnt)
        {
            // Without a limit every point counts as inside; with one, a point on the boundary
            // still passes, so only coordinates strictly outside the rectangle are rejected.
            if (!IsLimited)
                return true;

            if (!double.IsNaN(BotLeftDrawingPoint.X) && MathUtils.DLT(globalPnt.X, BotLeftDrawingPoint.X))
                return false;

            if (!double.IsNaN(BotLeftDrawingPoint.Y) && MathUtils.DLT(globalPnt.Y, BotLeftDrawingPoint.Y))
                return false;

            if (!double.IsNaN(TopRightDrawingPoint.X) && MathUtils.DGT(globalPnt.X, TopRightDrawingPoint.X))
                return false;

            if (!double.IsNaN(TopRightDrawingPoint.Y) && MathUtils.DGT(globalPnt.Y, TopRightDrawingPoint.Y))
                return false;

            return true;
        }

        public void DeleteNonInitializedGeometry()
        {
            // The items are gathered first and removed in a second pass, because removing from an
            // ObservableCollection while a foreach is running over it throws
            // InvalidOperationException.
            var forDelete = new List<IGeometry>();

            foreach (var g in GeometryCollection)
            {
                if (g == null)
                    continue;

                if (!g.IsInitialized)
                    forDelete.Add(g);
            }

            foreach (var g in forDelete)
            {
                GeometryCollection.Remove(g);
            }

            // Uninitialized items are also taken out of Selection; NonIntializedSelectionGeom is a
            // fresh list, so these removals do not disturb the loop.
            foreach (var s in NonIntializedSelectionGeom)
            {
                Selection.Remove(s);
            }
        }

        /// <summary>Получить список геометрии, относящейся к выбранной</summary>
        public List<IGeometry> GetDependendGeometry(ICollection<IGeometry> selectedGeometry)
        {
            // The result holds only dependents, not the given geometry itself. Example: if C
            // depends on B and B depends on A, passing [A] returns [B, C].
            var result = new List<IGeometry>();

            if (selectedGeometry == null)
                return result;

            foreach (var builderGeom in selectedGeometry)
            {
                if (builderGeom == null) continue;
                _GetDependendGeometry(ref result, builderGeom);
            }
            return result;
        }

        private void _GetDependendGeometry(ref List<IGeometry> resultList, IGeometry headGeom)
        {
            if (headGeom == null)
                return;

            foreach (var geometry in GeometryCollection)
            {
                if (geometry == null)
                    continue;

                // Geometry already collected is skipped; together with the check before adding,
                // this stops the recursion on cyclic dependencies.
                if (resultList.Contains(geometry))
                    continue;

                foreach (var dependency in geometry.Dependencies.Values)
                {
                    if (dependency == null)
                        continue;
                    foreach (var rel in dependency)
                    {
                        if (rel == null)
                            continue;
                        // A geometry counts as dependent when any relation in any of its
                        // dependency lists names headGeom's Guid. Once added, the geometry is
                        // searched in turn for its own dependents.
                        if (rel.GeometryGuid == headGeom.GeometryGuid)
                        {
                            if (!resultList.Contains(geometry))
                            {
                                resultList.Add(geometry);
                                _GetDependendGeometry(ref resultList, geometry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Смещает выбранную геометрию на offset</summary>
        public bool MoveSelection(Vector offset)
        {
            if (Selection == null)
                return false;

            if (Selection.Count == 0)
                return false;

            // With a limit set, the offset is first clamped so that the combined bounding box of
            // the selection stays inside the drawing.
            if (IsLimited)
            {
                bool bMinXSeted = false;
                double minX = 0;
                bool bMaxXSeted = false;
                double maxX = 0;
                bool bMinYSeted = false;
                double minY = 0;
                bool bMaxYSeted = false;
                double maxY = 0;
                foreach (var item in Selection)
                {
                    if (item == null)
                        continue;

                    item.BoundBox(out Point min, out Point max);
                    // Each flag marks whether its extreme has been seeded yet; the first non-null
                    // item sets all four, and later items only extend them.
                    if (!bMinXSeted || MathUtils.DLT(min.X, minX))
                    {
                        if (!bMinXSeted)
                            bMinXSeted = true;
                        minX = min.X;
                    }

                    if (!bMaxXSeted || MathUtils.DGT(max.X, maxX))
                    {
                        if (!bMaxXSeted)
                            bMaxXSeted = true;
                        maxX = max.X;
                    }

                    if (!bMinYSeted || MathUtils.DLT(min.Y, minY))
                    {
                        if (!bMinYSeted)
                            bMinYSeted = true;
                        minY = min.Y;
                    }

                    if (!bMaxYSeted || MathUtils.DGT(max.Y, maxY))
                    {
                        if (!bMaxYSeted)
                            bMaxYSeted = true;
                        maxY = max.Y;
                    }
                }

                // If every selected item is null, no box exists and the move is refused.
                if (!bMinXSeted || !bMaxXSeted || !bMinYSeted || !bMaxYSeted)
                    return false;

                var newWidth = maxX - minX;
                var newHeight = maxY - minY;

                // A selection wider or taller than the drawing cannot fit, so nothing moves and
                // the method returns false.
                if (MathUtils.DGT(newWidth, Width) || MathUtils.DGT(newHeight, Height))
                    return false;

                if (!double.IsNaN(BotLeftDrawingPoint.X))
                {
                    // The offset is shortened so that the box lands on the edge. Example: box X
                    // from 10 to 30 with offset.X = -15 gives -5, below 0, so offset.X becomes -10
                    // and the box ends at 0 to 20.
                    if (MathUtils.DLT(minX + offset.X, BotLeftDrawingPoint.X))
                        offset.X = BotLeftDrawingPoint.X - minX;
                }

                if (!double.IsNaN(BotLeftDrawingPoint.Y))
                {
                    if (MathUtils.DLT(minY + offset.Y, BotLeftDrawingPoint.Y))
                        offset.Y = BotLeftDrawingPoint.Y - minY;
                }

                if (!double.IsNaN(TopRightDrawingPoint.X))
                {
                    // Same on the right. Example: Width 100, maxX 30 and offset.X 80 give 110, so
                    // offset.X becomes 70. Vector is a struct, so these changes stay inside this
                    // method.
                    if (MathUtils.DGT(maxX + offset.X, TopRightDrawingPoint.X))
                        offset.X = TopRightDrawingPoint.X - maxX;
                }

                if (!double.IsNaN(TopRightDrawingPoint.Y))
                {
                    if (MathUtils.DGT(maxY + offset.Y, TopRightDrawingPoint.Y))
                        offset.Y = TopRightDrawingPoint.Y - maxY;
                }
            }

            foreach (var item in Selection)
            {
                if (item == null)
                    continue;

                // Before each item moves, it drops relations to geometry outside the selection, so
                // the moved group is no longer tied to objects that stay in place.
                _RemoveOutsideDependencies(Selection.ToList(), item);

                // All items move by the same clamped offset, which keeps their relative layout.
                item.Move(offset, null, false);
            }

            // RelationsCore is notified once for the whole selection after all items have moved,
            // rather than once per item.
            RelationsCore.OnGeometryChanged(GeometryCollection.ToList(), Selection.ToList());

            return true;
        }

        private void _RemoveOutsideDependencies(List<IGeometry> selection, IGeometry geomForCheck)
        {
            if (selection == null)
                return;

            if (geomForCheck == null)
                return;

            // Children are processed first, so relations held inside a composite are checked
            // against the same selection.
            var composite = geomForCheck.CompositeGeometry;
            if (composite != null)
            {
                foreach (var children in composite.Children)
                {
                    if (children == null)
                        continue;
                    _RemoveOutsideDependencies(selection, children);
                }
            }

            foreach (var dependenceKey in geomForCheck.Dependencies.Keys)
            {
                var dependenceRelations = geomForCheck.Dependencies[dependenceKey];
                if (dependenceRelations == null)
                    continue;

                var removeList = new List<IGeometryRelation>();

                foreach (var relation in dependenceRelations)
                {
                    if (relation == null)
                        continue;
                    // A relation is kept when its target, or a nested child with that Guid, is in
                    // the selection, or when it is an internal composite relation; every other
                    // relation is removed.
                    var bDependends = _FindGeomInSelection(selection, relation.GeometryGuid);
                    if (bDependends == null && !relation.IsInternalCompositeRelation)
                        removeList.Add(relation);
                }

                // Removal is deferred to this loop because the relation list cannot be changed
                // while it is being enumerated.
                foreach (var relation in removeList)
                    geomForCheck.Dependencies[dependenceKey].Remove(relation);
            }
        }

        private IGeometry _FindGeomInSelection(List<IGeometry> selection, Guid geometryGUID)
        {
            if (selection == null)
                return null;

            foreach (var builderGeom in selection)
            {
                if (builderGeom == null)
                    continue;

                // The search is depth-first: a composite's children are checked before the
                // composite itself, and the first match is returned.
                var composite = builderGeom.CompositeGeometry;
                if (composite != null)
                {
                    var findResult = _FindGeomInSelection(composite.Children, geometryGUID);
                    if (findResult != null)
                        return findResult;
                }

                if (builderGeom.GeometryGuid == geometryGUID)
                    return builderGeom;
            }
            return null;
        }

        /// <summary>Обновляет геометрию на положение в пределах чертежа</summary>
        private void _UpdateGeometryPlacementInAreaState()
        {
            if (IsLimited)
            {
                // The limit rectangle starts at the origin, matching BotLeftDrawingPoint and
                // TopRightDrawingPoint.
                var limitedArea = new Rect(0, 0, Width, Height);
                foreach (var geom in GeometryCollection)
                {
                    if (geom == null)
                        continue;
                    geom.PlacementInAreaState = geom.GetPlacementState(limitedArea);
                }
            }
            else
            {
                foreach (var geom in GeometryCollection)
                {
                    if (geom == null)
                        continue;
                    geom.PlacementInAreaState = PlacementInAreaState.Inside;
                }
            }
        }

        /// <summary>
        /// Gives cloned geometry the dependencies its originals had, with each relation redirected
        /// to the clone of its old target. Example: original A depends on B and the map is {A→A',
        /// B→B'}; A' then gets a relation to B' under the same key. It returns false only when an
        /// argument is null.
        /// </summary>
        public static bool RestoreDependencies(Dictionary<IGeometry, IGeometry> oldToNewGeometryMap,
            List<IGeometry> clonedGeomList, bool bIsInternalCompositeRelation)
        {
            if (oldToNewGeometryMap == null)
                return false;
            if (clonedGeomList == null)
                return false;

            // Восстановить зависимости
            foreach (var geom in clonedGeomList)
            {
                if (geom == null)
                    continue;

                var composite = geom.CompositeGeometry;
                if (composite != null)
                {
                    // Composite children are restored first using the same map, so clones inside a
                    // group are relinked too.
                    RestoreDependencies(oldToNewGeometryMap, composite.Children, bIsInternalCompositeRelation);
                }

                // The map runs from old to new, so the original is found by a reverse lookup on
                // the clone.
                var oldGeometry = FindKey(oldToNewGeometryMap, geom);
                if (oldGeometry == null)
                    continue;

                var oldDependencies = oldGeometry.Dependencies;
                if (oldDependencies == null)
                    continue;

                foreach (var key in oldDependencies.Keys)
                {
                    var sourceDependRelations = oldDependencies[key];
                    if (sourceDependRelations == null)
                        continue;

                    foreach (var oldRelation in sourceDependRelations)
                    {
                        if (oldRelation == null)
                            continue;

                        // The target is located by Guid among the originals. Relations whose
                        // target was not cloned are skipped, so a clone never points back at an
                        // original.
                        var oldDependGeom = oldToNewGeometryMap.Keys.FirstOrDefault(g => g.GeometryGuid == oldRelation.GeometryGuid);
                        if (oldDependGeom == null)
                            continue;

                        var newDependGeom = oldToNewGeometryMap[oldDependGeom];
                        if (newDependGeom == null)
                            continue;

                        var newRelation = oldRelation.Clone(newDependGeom, bIsInternalCompositeRelation);
                        if (newRelation == null)
                            continue;

                        // New relations are appended to any list the clone already has under that
                        // key; a missing or null list is created first.
                        if (!geom.Dependencies.ContainsKey(key) || geom.Dependencies[key] == null)
                            geom.Dependencies[key] = new List<IGeometryRelation>();

                        geom.Dependencies[key].Add(newRelation);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A linear reverse lookup that compares by reference, not by equality. It returns the
        /// first original whose value is this exact clone, or null when none matches.
        /// </summary>
        public static IGeometry FindKey(Dictionary<IGeometry, IGeometry> oldToNewGeometryMap, IGeometry newGeometry)
        {
            if (oldToNewGeometryMap == null)
                return null;
            if (newGeometry == null)
                return null;

            foreach (var key in oldToNewGeometryMap.Keys)
            {
                if (key == null)
                    continue;

                var value = oldToNewGeometryMap[key];
                if (value == null)
                    continue;

                if (ReferenceEquals(newGeometry, value))
                    return key;
            }

            return null;
        }
        #endregion Methods

    }
}
