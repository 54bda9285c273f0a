/*
 * Holds per-category settings for elevation annotations as bindable properties that notify only on
 * a real change. The settings cover horizontal placement and offset, where the spot dimension
 * goes, and an optional second element type for the bottom face. They also cover a per-category
 * minimum vertical distance and the axial and overall flags. The constructor defaults the second
 * type to the first supplied type, and floors default to annotating top and bottom faces. SetState
 * layers saved values over these defaults after the base restores the common fields. GetState
 * writes element types as display names.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;

namespace elveRa.ViewModels.Configurations
{
    /// <inheritdoc />
    /// <summary>
    /// View-model for configuration of simple category
    /// </summary>
    public class ElevationCategoryConfiguration : CategoryConfiguration
    {
        #region Private fields

        private HorizontalPosition _horizontalPosition;
        /// <summary>
        /// The starting offset is 24, unlike the 16 used by the dimension category configuration.
        /// </summary>
        private int _horizontalOffset = 24;
        private bool _isDiffTypeForBottomFace;
        private SpotDimPosition _spotDimPosition;
        /// <summary>
        /// The override flag and its distance start as false and 0 and are stored independently of
        /// each other.
        /// </summary>
        private bool _isCatOverridesMinVerticalDistance = false;
        private int _minVerticalDistance = 0;
        private RevitElementType _secondarySelectedElementType;
        private bool _axial = false;
        private bool _overall = false;

        #endregion

        /// <inheritdoc />
        /// <summary>
        /// View-model for configuration of simple category
        /// </summary>
        public ElevationCategoryConfiguration(RevitBuiltInCategory revitBuiltInCategory, List<RevitElementType> elementTypes)
            : base(revitBuiltInCategory, elementTypes)
        {
            // The default is the first entry of the supplied list, or null if the list is empty.
            SecondarySelectedElementType = elementTypes.FirstOrDefault();
            // Only floors get this default; other categories keep the enum's default value until
            // SetState runs.
            if (IsBuiltInCategoryFloor)
                SpotDimPosition = SpotDimPosition.TopAndBottomFaces;
        }

        /// <summary>
        /// У базового объекта указана категория "Перекрытия"
        /// </summary>
        public bool IsBuiltInCategoryFloor => RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Floors;

        /// <summary>
        /// Использовать разные типы для нижней грани категории
        /// </summary>
        public bool IsDiffTypeForBottomFace
        {
            get => _isDiffTypeForBottomFace;
            set
            {
                if (_isDiffTypeForBottomFace == value)
                    return;
                _isDiffTypeForBottomFace = value;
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
        /// True for pipes, ducts, cable trays and furniture. Overall is persisted regardless of
        /// this flag.
        /// </summary>
        public bool OverallVisibility => IsMepCurve || RevitBuiltInCategory.BuiltInCategory == BuiltInCategory.OST_Furniture;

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
        /// Horizontal offset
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
        /// Допустимые позиции оличного размера
        /// </summary>
        public IEnumerable<SpotDimPosition> SpotDimPositions =>
            System.Enum.GetValues(typeof(SpotDimPosition)).Cast<SpotDimPosition>();

        /// <summary>
        /// Расположение в точке уровня оличного размера
        /// </summary>
        public SpotDimPosition SpotDimPosition
        {
            get => _spotDimPosition;
            set
            {
                if (_spotDimPosition == value)
                    return;
                _spotDimPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Тип размера (Может задаваться как для категории, так и глобально)
        /// </summary>
        public RevitElementType SecondarySelectedElementType
        {
            get => _secondarySelectedElementType;
            set
            {
                if (_secondarySelectedElementType == value)
                    return;
                _secondarySelectedElementType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Индивидуально указывать минимальную вертикальную дистанцию для категории?
        /// </summary>
        public bool IsCatOverridesMinVerticalDistance
        {
            get => _isCatOverridesMinVerticalDistance;
            set
            {
                if (_isCatOverridesMinVerticalDistance == value)
                    return;
                _isCatOverridesMinVerticalDistance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Минимальная вертикальная дистанция для категории
        /// </summary>
        public int MinVerticalDistance
        {
            get => _minVerticalDistance;
            set
            {
                if (_minVerticalDistance == value)
                    return;
                _minVerticalDistance = value;
                OnPropertyChanged();
            }
        }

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

        /// <inheritdoc />
        public override void SetState(CategoryConfigurationState state)
        {
            base.SetState(state);
            if (state is ElevationCategoryConfigurationState elevationCategoryConfigurationState)
            {
                HorizontalPosition = elevationCategoryConfigurationState.HorizontalPosition;
                HorizontalOffset = elevationCategoryConfigurationState.HorizontalOffset;
                IsDiffTypeForBottomFace = elevationCategoryConfigurationState.IsDiffTypeForBottomFace;
                // The saved name is looked up in ElementTypes. With no match, the current value is
                // kept, which is the constructor's first-type default on a fresh object.
                SecondarySelectedElementType = ElementTypes.FirstOrDefault(t => t.DisplayName == elevationCategoryConfigurationState.SecondarySelectedElementType) ?? SecondarySelectedElementType;
                // The restored value replaces the floor default set in the constructor, so a saved
                // floor setting wins.
                SpotDimPosition = elevationCategoryConfigurationState.SpotDimPosition;
                IsCatOverridesMinVerticalDistance = elevationCategoryConfigurationState.IsCatOverridesMinVerticalDistance;
                // The distance is restored even when the override flag is false, so both values
                // survive a round trip.
                MinVerticalDistance = elevationCategoryConfigurationState.MinVerticalDistance;
                Axial = elevationCategoryConfigurationState.Axial;
                Overall = elevationCategoryConfigurationState.Overall;
            }
        }

        /// <inheritdoc />
        public override CategoryConfigurationState GetState()
        {
            // The second type is saved by DisplayName, with an empty string when none is set.
            // SetState then keeps its fallback for any name it cannot find.
            return new ElevationCategoryConfigurationState
            {
                RevitBuiltInCategory = RevitBuiltInCategory.BuiltInCategory,
                CategorySpecifiedState = RevitBuiltInCategory.CategorySpecifiedState,
                IsSelected = IsSelected,
                SelectedElementType = SelectedElementType?.DisplayName ?? string.Empty,
                OffsetFrom = OffsetFrom,
                HorizontalPosition = HorizontalPosition,
                HorizontalOffset = HorizontalOffset,
                SecondarySelectedElementType = SecondarySelectedElementType?.DisplayName ?? string.Empty,
                SpotDimPosition = SpotDimPosition,
                IsDiffTypeForBottomFace = IsDiffTypeForBottomFace,
                IsCatOverridesMinVerticalDistance = IsCatOverridesMinVerticalDistance,
                MinVerticalDistance = MinVerticalDistance,
                Axial = Axial,
                Overall = Overall
            };
        }
    }
}
