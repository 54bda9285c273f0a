/*
 * Holds the chosen rebar shape and hook type for one named shape, both for UI binding and for
 * XML-serialized settings. Each list starts with an "auto" entry whose holder wraps null. The
 * constructor then appends the shapes found for the named shape and builds the hook list.
 * Selecting a shape, by object or by name, rebuilds the hook list and tries to keep the hook with
 * the same name. Only the names and flags are serialized, and the name setters resolve them back
 * to objects, so Clone and SetFrom copy names and must set ShapeName before HookName. Turning
 * HasShape off also turns HasHook off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Services;

namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Rebar shapes and hooks
    /// </summary>
    public class RebarShapeAndHook : ObservableObject, ICloneable<RebarShapeAndHook>
    {
        private RebarShapeHolder _shape;
        private RebarHookTypeHolder _hook;
        private bool _hasShape;
        private bool _hasHook;
        private string _shapeName = string.Empty;
        private string _hookName = string.Empty;

        /// <summary>
        /// Seeds both lists with the null-backed "auto" holder. This means Shape and Hook are never
        /// null at start, First() cannot fail, and RefillHooks can read Shape.RebarShape safely.
        /// </summary>
        private RebarShapeAndHook()
        {
            Shapes = new List<RebarShapeHolder>(1) { new RebarShapeHolder(null) };
            Hooks = new ObservableCollection<RebarHookTypeHolder> { new RebarHookTypeHolder(null) };
            // Assigns the fields directly instead of using the setters, so no hook refill or
            // ShapeChanged event runs before NamedShape is set.
            _shape = Shapes.First();
            _hook = Hooks.First();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RebarShapeAndHook"/>
        /// </summary>
        /// <param name="namedShape"> <see cref="RebarNamedShape"/> </param>
        public RebarShapeAndHook(RebarNamedShape namedShape) : this()
        {
            NamedShape = namedShape;
            // Found shapes go after the "auto" entry, so index 0 always stays "auto".
            Shapes.AddRange(RebarShapeSearchService.Instance.GetRebarShapes(namedShape));
            // Runs with the "auto" shape selected, so hook angles come from the named shape
            // through GetHookAngles.
            RefillHooks();
        }

        /// <summary>
        /// Shape changed
        /// </summary>
        public event EventHandler<RebarShapeHolder> ShapeChanged;

        /// <summary>
        /// Shape enum value
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RebarNamedShape NamedShape { get; }

        /// <summary>
        /// Has shape
        /// </summary>
        public bool HasShape
        {
            get => _hasShape;
            set
            {
                _hasShape = value;
                // Goes through the HasHook setter, so ShapeColumnSpan change is raised too.
                if (!value)
                    HasHook = false;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets revit rebar shapes <see cref="RebarShape"/>
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<RebarShapeHolder> Shapes { get; }

        /// <summary>
        /// Shape (<see cref="Shapes"/>) <see cref="NamedShape"/>
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RebarShapeHolder Shape
        {
            get => _shape;
            set
            {
                _shape = value;
                // Updates the backing field rather than ShapeName, whose setter would call back
                // into Shape.
                _shapeName = value != null ? value.Name : string.Empty;
                // The hook list is rebuilt for the new shape before PropertyChanged and
                // ShapeChanged fire.
                RefillHooks();
                OnPropertyChanged();
                ShapeChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Shape (<see cref="Shapes"/>) name <see cref="NamedShape"/>
        /// </summary>
        public string ShapeName
        {
            get => _shapeName;
            set
            {
                // The name is stored even when no shape matches, so it keeps its value while Shape
                // stays unchanged.
                var changed = _shapeName != value;
                _shapeName = value;
                if (changed)
                {
                    if (Shapes != null)
                    {
                        // Matches by Name. The "auto" entry has an empty name, so changing
                        // ShapeName from "X" to "" selects "auto".
                        var shape = Shapes.FirstOrDefault(s => s.Name == value);
                        if (shape != null)
                            Shape = shape;
                    }
                }
            }
        }

        /// <summary>
        /// Grid column span
        /// </summary>
        public int ShapeColumnSpan => HasHook ? 1 : 3;

        /// <summary>
        /// has Hook
        /// </summary>
        public bool HasHook
        {
            get => _hasHook;
            set
            {
                _hasHook = value;
                OnPropertyChanged();
                // ShapeColumnSpan depends on HasHook (1 with a hook, 3 without), so its change is
                // raised here as well.
                OnPropertyChanged(nameof(ShapeColumnSpan));
            }
        }

        /// <summary>
        /// Gets revit rebar hook types <see cref="RebarHookType"/>
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<RebarHookTypeHolder> Hooks { get; }

        /// <summary>
        /// Hook (<see cref="Hooks"/>)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RebarHookTypeHolder Hook
        {
            get => _hook;
            set
            {
                _hook = value;
                // A null hook leaves an empty name.
                _hookName = value?.Name ?? string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hook (<see cref="Hooks"/>) name
        /// </summary>
        public string HookName
        {
            get => _hookName;
            set
            {
                var changed = _hookName != value;
                _hookName = value;
                if (changed)
                {
                    // Looks only in the current Hooks, which depend on the selected shape. A hook
                    // name set before its shape may therefore find no match.
                    var hook = Hooks.FirstOrDefault(h => h.Name == value);
                    if (hook != null)
                        Hook = hook;
                }
            }
        }

        /// <summary>
        /// Deep clone object
        /// </summary>
        /// <returns></returns>
        public RebarShapeAndHook Clone()
        {
            // The new instance reloads its shape list. Initializer order matters: HasShape comes
            // before HasHook so that a false HasShape cannot clear the copied HasHook, and
            // ShapeName comes before HookName so that the hook is looked up in the new shape's
            // list.
            return new RebarShapeAndHook(NamedShape)
            {
                HasShape = HasShape,
                HasHook = HasHook,
                ShapeName = ShapeName,
                HookName = HookName
            };
        }

        /// <summary>
        /// Updates values from input object
        /// </summary>
        /// <param name="rebarShapeAndHook"></param>
        /// <param name="setHook"></param>
        public void SetFrom(RebarShapeAndHook rebarShapeAndHook, bool setHook)
        {
            // HasShape is never copied; HasHook is copied only on request.
            if (setHook)
                HasHook = rebarShapeAndHook.HasHook;
            // Shape first, so the hook name below resolves against the refilled hook list.
            ShapeName = rebarShapeAndHook.ShapeName;
            HookName = rebarShapeAndHook.HookName;
        }

        /// <summary>
        /// Gets <see cref="RebarStyle"/> by shape or <see cref="NamedShape"/>
        /// </summary>
        /// <returns></returns>
        public RebarStyle GetRebarStyle()
        {
            // An explicit style on the selected shape wins. The "auto" holder has a null style, so
            // it falls through to the named-shape mapping.
            if (Shape != null && Shape.RebarStyle.HasValue)
                return Shape.RebarStyle.Value;

            switch (NamedShape)
            {
                case RebarNamedShape.Straight:
                case RebarNamedShape.Bottle:
                case RebarNamedShape.LShaped:
                case RebarNamedShape.LShapedWithBigBend:
                case RebarNamedShape.UShaped:
                case RebarNamedShape.CShapedWithSketchHook:
                case RebarNamedShape.SShapedWithSketchHook:
                case RebarNamedShape.Spiral:
                case RebarNamedShape.Knot:
                    return RebarStyle.Standard;
                case RebarNamedShape.CShapedWithRevitHook:
                case RebarNamedShape.SShapedWithRevitHook:
                case RebarNamedShape.Girth:
                case RebarNamedShape.Circle:
                case RebarNamedShape.Triangular:
                case RebarNamedShape.Rhombus:
                    return RebarStyle.StirrupTie;
                default:
                    // Any named shape not listed above throws.
                    throw new ArgumentOutOfRangeException(nameof(NamedShape), NamedShape, null);
            }
        }

        private void RefillHooks()
        {
            // Captured so that a hook with the same name can be reselected after the list is
            // rebuilt.
            var currentHookName = HookName;

            // Keeps the "auto" entry at index 0 and drops the rest. Hook itself is not reset here.
            ClearExceptFirst(Hooks);

            // defined by shape?
            IList<double> hookAngles;
            // Angles come from the selected shape only when a real shape is chosen and the active
            // document's reinforcement settings say that the shape defines hooks. Otherwise they
            // come from the named shape.
            if (Shape.RebarShape != null && ReinforcementSettings.GetReinforcementSettings(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document) is { } settings && settings.RebarShapeDefinesHooks)
            {
                // as 0 - StartHook, as 1 - EndHook
                hookAngles = new List<double>();
                var startAngle = Shape.RebarShape.GetDefaultHookAngle(0);
                var endAngle = Shape.RebarShape.GetDefaultHookAngle(1);
                hookAngles.Add(startAngle);
                // Avoids a duplicate angle. A start and end of 135 give [135]; 90 and 135 give
                // [90, 135].
                if (endAngle != startAngle)
                    hookAngles.Add(endAngle);
            }
            else
            {
                hookAngles = GetHookAngles();
            }

            // Named shapes with no hook angles leave only "auto" in the list and skip reselection.
            if (hookAngles == null) 
                return;
            
            // Hook types are filtered by both the angles and the rebar style.
            foreach (var hookType in RebarTypeService.Instance.GetRebarHookTypes(
                         hookAngles,
                         GetRebarStyle()))
            {
                Hooks.Add(new RebarHookTypeHolder(hookType));
            }

            // If the old name is not in the new list, it falls back to the first entry, "auto". An
            // empty old name leaves Hook untouched.
            if (!string.IsNullOrEmpty(currentHookName))
                Hook = Hooks.FirstOrDefault(h => h.Name == currentHookName) ?? Hooks.First();
        }

        private static void ClearExceptFirst(IList rebarHookTypeHolders)
        {
            // Removes from the end so the remaining indices stay valid, and stops at 1 to keep
            // index 0. On an empty list the loop never runs.
            for (var i = rebarHookTypeHolders.Count - 1; i >= 1; i--)
            {
                rebarHookTypeHolders.RemoveAt(i);
            }
        }

        private List<double> GetHookAngles()
        {
            switch (NamedShape)
            {
                case RebarNamedShape.CShapedWithRevitHook:
                case RebarNamedShape.SShapedWithRevitHook:
                    return new List<double>(1) { 180 };
                case RebarNamedShape.Girth:
                case RebarNamedShape.Circle:
                case RebarNamedShape.Triangular:
                case RebarNamedShape.Rhombus:
                    return new List<double>(3) { 90, 135, 180 };
            }

            // Every other named shape, such as Straight or LShaped, gets null, meaning no hook
            // types are offered.
            return null;
        }
    }
}
