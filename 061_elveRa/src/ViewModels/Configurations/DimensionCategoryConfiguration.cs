/*
 * Holds the per-category settings for linear dimensioning as bindable properties. Each setter
 * stores a value and raises a change notification only when the value differs. The constructor
 * fixes whether the category is rebar. For rebar it also loads the document's multi-annotation
 * types, selects the first one and starts in CreateDimension mode. IsDimensionMode and
 * IsMultiAnnotationMode are computed from IsRebar and RebarDimensioningMode, so the mode setter
 * raises their notifications itself. SetState lets the base restore the common fields and then
 * copies the dimension-specific ones. GetState builds a new state object, saving element types by
 * DisplayName.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;
using elveRa.Services;
using ModPlusAPI.Mvvm;

namespace elveRa.ViewModels.Configurations
{
    /// <inheritdoc />
    /// <summary>
    /// View-model for configuration of simple category
    /// </summary>
    public class DimensionCategoryConfiguration : CategoryConfiguration
    {
        #region Private fields
        
        private bool _createHorizontalDimension;
        /// <summary>
        /// Both offsets start at 16 until SetState overwrites them from a saved state.
        /// </summary>
        private int _verticalOffset = 16;
        private VerticalPosition _verticalPosition;
        private bool _createVerticalDimension;
        private int _horizontalOffset = 16;
        private HorizontalPosition _horizontalPosition;
        private bool _byGeometryCenter;
        private bool _bindToGrids;
        private bool _bindToLevels;
        private bool _axial = false;
        private bool _overall = false;

        // Rebar dimensioning properties
        private RebarDimensioningMode _rebarDimensioningMode;
        /// <summary>
        /// Stays null for non-rebar categories, because MultiAnnotationElementTypes is never filled
        /// for them.
        /// </summary>
        private RevitElementType _selectedMultiAnnotationType;
        private int _multiAnnotationTagOffset;
        private bool _useEqualityFormula;
        
        #endregion
        
        /// <inheritdoc />
        /// <summary>
        /// View-model for configuration of simple category
        /// </summary>
        public DimensionCategoryConfiguration(RevitBuiltInCategory revitBuiltInCategory, List<RevitElementType> elementTypes)
            : base(revitBuiltInCategory, elementTypes)
        {
            // Initialize rebar properties if this is a rebar category
            if (revitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Rebar)
            {
                // Precondition: elementTypes must hold at least one entry with a non-null
                // ElementType, because the document is read from that entry. If none exists,
                // FirstOrDefault returns null and the dereference throws. The predicate skips
                // placeholder entries such as the SetByMainConfiguration one that
                // DimensionConfiguration puts at index 0.
                MultiAnnotationElementTypes = new CollectorService(elementTypes
                        .FirstOrDefault(t => t.ElementType != null).ElementType.Document)
                    .GetMultiAnnotationTypes()
                    .Select(t => new RevitElementType(ElementTypeType.Revit, t))
                    .ToList();
                // Null when the document has no multi-annotation types; SetState and GetState both
                // handle a null selection.
                SelectedMultiAnnotationType = MultiAnnotationElementTypes.FirstOrDefault();
                // Goes through the setter, so the two derived mode flags are notified as well.
                RebarDimensioningMode = RebarDimensioningMode.CreateDimension;
                // IsRebar is get-only, so it can be set only here and stays fixed for the object's
                // lifetime.
                IsRebar = true;
            }
            else
            {
                // MultiAnnotationElementTypes is left null on this branch, which is why SetState
                // reads it with a null-conditional.
                IsRebar = false;
            }
        }
        
        /// <summary>
        /// Create dimension by point
        /// </summary>
        public bool CreateHorizontalDimension
        {
            get => _createHorizontalDimension;
            set
            {
                // The equality guard stops redundant notifications; for example, SetState
                // assigning an unchanged value raises nothing.
                if (_createHorizontalDimension == value)
                    return;
                _createHorizontalDimension = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Vertical position
        /// </summary>
        public VerticalPosition VerticalPosition
        {
            get => _verticalPosition;
            set
            {
                if (_verticalPosition == value)
                    return;
                _verticalPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Paired with VerticalPosition and saved and restored by GetState/SetState.
        /// </summary>
        public int VerticalOffset
        {
            get => _verticalOffset;
            set
            {
                if (_verticalOffset == value)
                    return;
                _verticalOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Create dimensions by horizontal ends
        /// </summary>
        public bool CreateVerticalDimension
        {
            get => _createVerticalDimension;
            set
            {
                if (_createVerticalDimension == value)
                    return;
                _createVerticalDimension = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Horizontal position
        /// </summary>
        public HorizontalPosition HorizontalPosition
        {
            get => _horizontalPosition;
            set
            {
                if (_horizontalPosition == value)
                    return;
                _horizontalPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Paired with HorizontalPosition and saved and restored by GetState/SetState.
        /// </summary>
        public int HorizontalOffset
        {
            get => _horizontalOffset;
            set
            {
                if (_horizontalOffset == value)
                    return;
                _horizontalOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Declare dimension reference by geometry center
        /// </summary>
        public bool ByGeometryCenter
        {
            get => _byGeometryCenter;
            set
            {
                if (_byGeometryCenter == value)
                    return;
                _byGeometryCenter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bind dimension to any grids that intersect its references
        /// </summary>
        public bool BindToGrids
        {
            get => _bindToGrids;
            set
            {
                if (_bindToGrids == value)
                    return;
                _bindToGrids = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bind dimension to any levels that intersect its references
        /// </summary>
        public bool BindToLevels
        {
            get => _bindToLevels;
            set
            {
                if (_bindToLevels == value)
                    return;
                _bindToLevels = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Is rebar category
        /// </summary>
        public bool IsRebar { get; }

        /// <summary>
        /// Dimensions are created (not a rebar category, or rebar in dimension mode)
        /// </summary>
        public bool IsDimensionMode => !IsRebar || RebarDimensioningMode == RebarDimensioningMode.CreateDimension;

        /// <summary>
        /// Multi-annotations are created for rebar
        /// </summary>
        public bool IsMultiAnnotationMode => IsRebar && RebarDimensioningMode == RebarDimensioningMode.CreateMultiAnnotation;

        /// <summary>
        /// Rebar dimensioning mode
        /// </summary>
        public RebarDimensioningMode RebarDimensioningMode
        {
            get => _rebarDimensioningMode;
            set
            {
                if (_rebarDimensioningMode == value)
                    return;
                _rebarDimensioningMode = value;
                OnPropertyChanged();
                // IsDimensionMode and IsMultiAnnotationMode have no setters, so they must be
                // announced here or bound views keep the old mode. For example, switching a rebar
                // category to CreateMultiAnnotation makes IsDimensionMode false and
                // IsMultiAnnotationMode true. For a non-rebar category IsDimensionMode stays true
                // whatever the mode is.
                OnPropertyChanged(nameof(IsDimensionMode));
                OnPropertyChanged(nameof(IsMultiAnnotationMode));
            }
        }

        /// <summary>
        /// Multi-annotation element types for rebar
        /// </summary>
        public IEnumerable<RevitElementType> MultiAnnotationElementTypes { get; }

        /// <summary>
        /// Selected multi-annotation type
        /// </summary>
        public RevitElementType SelectedMultiAnnotationType
        {
            get => _selectedMultiAnnotationType;
            set
            {
                // A changed selection is saved by GetState as the type's DisplayName, not as the
                // object.
                if (_selectedMultiAnnotationType == value)
                    return;
                _selectedMultiAnnotationType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tag offset for multi-annotation
        /// </summary>
        public int MultiAnnotationTagOffset
        {
            get => _multiAnnotationTagOffset;
            set
            {
                if (_multiAnnotationTagOffset == value)
                    return;
                _multiAnnotationTagOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Use equality dimensions for multi-annotation
        /// </summary>
        public bool UseEqualityFormula
        {
            get => _useEqualityFormula;
            set
            {
                if (_useEqualityFormula == value)
                    return;
                _useEqualityFormula = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Check if this category is MEP curve (pipe, duct or cable tray)
        /// </summary>
        public bool IsMepCurve => RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_PipeCurves
                                  || RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_DuctCurves
                                  || RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_CableTray;

        /// <summary>
        /// Alignment of the dimension
        /// </summary>
        public bool Axial
        {
            get => _axial;
            set
            {
                if (_axial == value)
                    return;
                _axial = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Can use overall dimension
        /// </summary>
        public bool Overall
        {
            get => _overall;
            set
            {
                if (_overall == value)
                    return;
                _overall = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True for pipes, ducts, cable trays and furniture. Overall is stored and restored
        /// whatever this flag is.
        /// </summary>
        public bool OverallVisibility => IsMepCurve || RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Furniture;

        /// <inheritdoc />
        public override void SetState(CategoryConfigurationState state)
        {
            // The base restores the common fields first. If the state is not a
            // DimensionCategoryConfigurationState, only those common fields change.
            base.SetState(state);
            if (state is DimensionCategoryConfigurationState dimensionCategoryConfigurationState)
            {
                CreateHorizontalDimension = dimensionCategoryConfigurationState.CreateHorizontalDimension;
                VerticalPosition = dimensionCategoryConfigurationState.VerticalPosition;
                VerticalOffset = dimensionCategoryConfigurationState.VerticalOffset;
                CreateVerticalDimension = dimensionCategoryConfigurationState.CreateVerticalDimension;
                HorizontalPosition = dimensionCategoryConfigurationState.HorizontalPosition;
                HorizontalOffset = dimensionCategoryConfigurationState.HorizontalOffset;
                ByGeometryCenter = dimensionCategoryConfigurationState.ByGeometryCenter;
                BindToGrids = dimensionCategoryConfigurationState.BindToGrids;
                BindToLevels = dimensionCategoryConfigurationState.BindToLevels;

                // Set rebar properties
                RebarDimensioningMode = dimensionCategoryConfigurationState.RebarDimensioningMode;
                // The saved type is matched by DisplayName. With no match, or with a null list for
                // non-rebar categories, the current selection is kept rather than cleared.
                var multiAnnotationType = MultiAnnotationElementTypes?.FirstOrDefault(t => t.DisplayName == dimensionCategoryConfigurationState.SelectedMultiAnnotationType);
                if (multiAnnotationType != null)
                {
                    SelectedMultiAnnotationType = multiAnnotationType;
                }
                // The remaining values are copied directly with no range checks, so any saved
                // integer is accepted as an offset.
                MultiAnnotationTagOffset = dimensionCategoryConfigurationState.MultiAnnotationTagOffset;
                UseEqualityFormula = dimensionCategoryConfigurationState.UseEqualityFormula;
                Axial = dimensionCategoryConfigurationState.Axial;
                Overall = dimensionCategoryConfigurationState.Overall;
            }
        }
        
        /// <inheritdoc />
        public override CategoryConfigurationState GetState()
        {
            // Element types are saved as display names, with an empty string when nothing is
            // selected. SetState maps each name back to an object from the current list.
            return new DimensionCategoryConfigurationState
            {
                RevitBuiltInCategory = RevitBuiltInCategory.BuiltInCategory,
                CategorySpecifiedState = RevitBuiltInCategory.CategorySpecifiedState,
                IsSelected = IsSelected,
                SelectedElementType = SelectedElementType?.DisplayName ?? string.Empty,
                OffsetFrom = OffsetFrom,
                CreateHorizontalDimension = CreateHorizontalDimension,
                VerticalPosition = VerticalPosition,
                VerticalOffset = VerticalOffset,
                CreateVerticalDimension = CreateVerticalDimension,
                HorizontalPosition = HorizontalPosition,
                HorizontalOffset = HorizontalOffset,
                ByGeometryCenter = ByGeometryCenter,
                BindToGrids = BindToGrids,
                BindToLevels = BindToLevels,
                RebarDimensioningMode = RebarDimensioningMode,
                SelectedMultiAnnotationType = SelectedMultiAnnotationType?.DisplayName ?? string.Empty,
                MultiAnnotationTagOffset = MultiAnnotationTagOffset,
                UseEqualityFormula = UseEqualityFormula,
                Axial = Axial,
                Overall = Overall
            };
        }
    }
}
