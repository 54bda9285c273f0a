/*
 * Holds the editable state of one transverse rebar shape: the work rebars it encloses
 * (CoveredRodsNumbers), its hook type, spiral settings and sketch data, plus UI commands that
 * shift or widen it across the rod layout. TryInitialize picks a starting set of covered rods from
 * RebarsData while avoiding rods or anchor pairs already held by other entries of Shapes.
 * InitMoveData and InitStretchData then fill private candidate lists that back the
 * CanMove/CanStretch flags and the Move/Stretch commands. Each command rewrites CoveredRodsNumbers
 * by index, redraws through DrawingData and rebuilds the candidate lists of every shape in Shapes,
 * because one shape's choice changes what is free for the others. Subclasses supply RebarsData,
 * Shapes, Definition, RebarBarTypeWrapper and DrawingData.
 */
namespace Reinforcement.Common.Models.TransverseShapes
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Enums;
    using Models.SaveDataObjects;
    using Models.WorkRebarsPosition;
    using Utils;
    using ModPlusAPI.DrawingControl;
    using ModPlusAPI.Windows;
    using static System.Math;

    /// <summary>
    /// Базовый класс поперечных арматурных стержней
    /// </summary>
    public abstract class BaseTransverseShape : ObservableObject
    {
        /// <summary>
        /// Backing value of SpiralPitch, starting at 200; the setter raises a change notification
        /// only when the new value differs from the stored one.
        /// </summary>
        private int _spiralPitch = 200;
        private TransverseShapeHookType _hookType;
        /// <summary>
        /// Backing value of SpiralRebarRadiusConstraintParameterName; it starts as null until a
        /// value is assigned through the property.
        /// </summary>
        private string _spiralRebarRadiusConstraintParameterName;

        /// <summary>
        /// Candidate rods for a move toward the left, rebuilt from scratch by InitMoveData. The
        /// commands read the nearest candidate from the end that faces the current position (Last
        /// for left and down, First for right and up), so the order in which these lists are filled
        /// decides which rod a single click reaches.
        /// </summary>
        private readonly List<WorkRebarNumber> _moveLeftNumbers = new List<WorkRebarNumber>();
        /// <summary>
        /// Four-rod shapes only: the second anchor that belongs to the entry at the same index in
        /// _moveLeftNumbers, so a four-rod move shifts both anchors together and keeps the distance
        /// between them.
        /// </summary>
        private readonly List<WorkRebarNumber> _moveLeftGirthPairNumbers = new List<WorkRebarNumber>();
        /// <summary>
        /// Right-side counterpart of _moveLeftNumbers; its First entry is the nearest candidate,
        /// and the girth list below stays index-aligned with it.
        /// </summary>
        private readonly List<WorkRebarNumber> _moveRightNumbers = new List<WorkRebarNumber>();
        private readonly List<WorkRebarNumber> _moveRightGirthPairNumbers = new List<WorkRebarNumber>();
        /// <summary>
        /// Up and down lists are used by vertical shapes in the same way as left and right are used
        /// by horizontal ones.
        /// </summary>
        private readonly List<WorkRebarNumber> _moveUpNumbers = new List<WorkRebarNumber>();
        private readonly List<WorkRebarNumber> _moveUpGirthPairNumbers = new List<WorkRebarNumber>();
        private readonly List<WorkRebarNumber> _moveDownNumbers = new List<WorkRebarNumber>();
        private readonly List<WorkRebarNumber> _moveDownGirthPairNumbers = new List<WorkRebarNumber>();

        /// <summary>
        /// Candidate rods for stretching, rebuilt by InitStretchData. For three-rod shapes they
        /// hold free rods of the end side split around the covered end rod; for four-rod shapes
        /// they hold possible positions of the second anchor split around its current place.
        /// </summary>
        private readonly List<WorkRebarNumber> _stretchLeftNumbers = new List<WorkRebarNumber>();
        private readonly List<WorkRebarNumber> _stretchRightNumbers = new List<WorkRebarNumber>();
        private readonly List<WorkRebarNumber> _stretchUpNumbers = new List<WorkRebarNumber>();
        private readonly List<WorkRebarNumber> _stretchDownNumbers = new List<WorkRebarNumber>();

        /// <summary>
        /// Стандартный конструктор
        /// </summary>
        protected BaseTransverseShape()
        {
            // CoveredRodsNumbers is get-only and created once here, so this single
            // CollectionChanged subscription keeps DisplayCoveredRodsNumbers in step with every
            // Add, Clear and index assignment; for covered rods "3" and "5" it shows "3-5".
            CoveredRodsNumbers = new ObservableCollection<WorkRebarNumber>();
            CoveredRodsNumbers.CollectionChanged += (_, _) => OnPropertyChanged(nameof(DisplayCoveredRodsNumbers));
            // The list instance is fixed for the life of the shape; only its contents can change.
            SpiralRebarShapeParameters = new List<string>();
        }

        /// <summary>
        /// Типоразмер арматурного стержня
        /// </summary>
        public RebarBarTypeWrapper RebarBarTypeWrapper { get; protected set; }

        /// <summary>
        /// Определение
        /// </summary>
        public TransverseShapeDefinition Definition { get; protected set; }

        /// <summary>
        /// Вид отгиба
        /// </summary>
        public TransverseShapeHookType HookType
        {
            get => _hookType;
            set
            {
                // Equal values return early, so assigning the same hook type again neither
                // notifies nor rewrites the bar type flags.
                if (_hookType == value)
                    return;
                _hookType = value;
                OnPropertyChanged(nameof(HookType));
                // The shape flags are recomputed after the notification; RebarBarTypeWrapper and
                // Definition must already be set at this point, because
                // ChangeRebarBarTypeWrapperByDefinition dereferences both.
                ChangeRebarBarTypeWrapperByDefinition();
            }
        }

        /// <summary>
        /// Параметры арматурного стержня
        /// </summary>
        public RebarParameters Parameters { get; set; }

        /// <summary>
        /// Показывать настройки спиралей
        /// </summary>
        public bool IsVisibleSpiralSettings => Definition.ImageName == TransverseShapeImageName.Circle_Spiral;

        /// <summary>
        /// Шаг закручивания спирали
        /// </summary>
        public int SpiralPitch
        {
            get => _spiralPitch;
            set
            {
                // Same early return as HookType: no notification when the pitch is unchanged.
                if (_spiralPitch == value)
                    return;
                _spiralPitch = value;
                OnPropertyChanged(nameof(SpiralPitch));
            }
        }

        /// <summary>
        /// Полученные с триггера текущего плагина параметры семейства спирали
        /// </summary>
        public List<string> SpiralRebarShapeParameters { get; }

        /// <summary>
        /// Параметр ограничения радиуса арматурного стержня для спирали
        /// </summary>
        public string SpiralRebarRadiusConstraintParameterName
        {
            get => _spiralRebarRadiusConstraintParameterName;
            set
            {
                if (_spiralRebarRadiusConstraintParameterName == value)
                    return;
                _spiralRebarRadiusConstraintParameterName = value;
                OnPropertyChanged(nameof(SpiralRebarRadiusConstraintParameterName));
            }
        }

        /// <summary>
        /// Обхватываемые стержни
        /// </summary>
        public ObservableCollection<WorkRebarNumber> CoveredRodsNumbers { get; }

        /// <summary>
        /// Отображаемые номера обхватываемых стержней
        /// </summary>
        public string DisplayCoveredRodsNumbers => string.Join("-", CoveredRodsNumbers.Select(c => c.DisplayNumber));

        /// <summary>
        /// Данные для построения эскиза
        /// </summary>
        public BaseDrawingData DrawingData { get; protected set; }

        /// <summary>
        /// Можно переместить влево
        /// </summary>
        public bool CanMoveLeft => _moveLeftNumbers.Any();

        /// <summary>
        /// Можно переместить влправо
        /// </summary>
        public bool CanMoveRight => _moveRightNumbers.Any();

        /// <summary>
        /// Можно переместить вверх
        /// </summary>
        public bool CanMoveUp => _moveUpNumbers.Any();

        /// <summary>
        /// Можно переместить вниз
        /// </summary>
        public bool CanMoveDown => _moveDownNumbers.Any();

        /// <summary>
        /// Можно растянуть влево
        /// </summary>
        public bool CanStretchLeft => _stretchLeftNumbers.Any();

        /// <summary>
        /// Можно растянуть вправо
        /// </summary>
        public bool CanStretchRight => _stretchRightNumbers.Any();

        /// <summary>
        /// Можно растянуть вверх
        /// </summary>
        public bool CanStretchUp => _stretchUpNumbers.Any();

        /// <summary>
        /// Можно растянуть вниз
        /// </summary>
        public bool CanStretchDown => _stretchDownNumbers.Any();

        /// <summary>
        /// Команда перемещения влево
        /// </summary>
        public ICommand MoveLeftCommand => new RelayCommand(MoveLeft);

        /// <summary>
        /// Команда перемещения вправо
        /// </summary>
        public ICommand MoveRightCommand => new RelayCommand(MoveRight);

        /// <summary>
        /// Команда перемещения вверх
        /// </summary>
        public ICommand MoveUpCommand => new RelayCommand(MoveUp);

        /// <summary>
        /// Команда перемещения вниз
        /// </summary>
        public ICommand MoveDownCommand => new RelayCommand(MoveDown);

        /// <summary>
        /// Команда растягивания влево
        /// </summary>
        public ICommand StretchLeftCommand => new RelayCommand(StretchLeft);

        /// <summary>
        /// Команда растягивания вправо
        /// </summary>
        public ICommand StretchRightCommand => new RelayCommand(StretchRight);

        /// <summary>
        /// Команда растягивания вверх
        /// </summary>
        public ICommand StretchUpCommand => new RelayCommand(StretchUp);

        /// <summary>
        /// Команда растягивания вниз
        /// </summary>
        public ICommand StretchDownCommand => new RelayCommand(StretchDown);

        /// <summary>
        /// Построить эскиз
        /// </summary>
        public void GenerateSketch()
        {
            // Delegates entirely to DrawingData, which a subclass must assign before this method
            // is called.
            DrawingData.GenerateCurvesForRevit();
        }

        /// <summary>
        /// Инициализация типа по умолчанию (при показе окна создания хомута)
        /// </summary>
        public virtual bool TryInitialize()
        {
            // Rods already enclosed by shapes of the same orientation and coverage are excluded so
            // a new shape does not start on rods such a shape already holds; ToList makes a
            // mutable copy so the two-rod branch can extend it.
            var usedRebarNumbersOfSameDefinition = GetUsedRebarNumbersOfSameDefinition().ToList();
            if (Definition.Coverage == TransverseShapeCoverage.Two)
            {
                // A two-rod shape additionally avoids every rod held by any four-rod shape,
                // whatever that shape's orientation.
                usedRebarNumbersOfSameDefinition.AddRange(GetUsedRebarNumbersOfCoverage(TransverseShapeCoverage.Four));
                // Undefined is seeded first as a marker: if the orientation is neither horizontal
                // nor vertical nothing else is added, and the check below returns false.
                var preferredPositions = new List<RelativeWorkRebarPosition> { RelativeWorkRebarPosition.Undefined };
                // Horizontal shapes start on the top row (TopLeft, Top, TopRight); vertical shapes
                // start on the left column (TopLeft, Left, BottomLeft).
                if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    preferredPositions.Add(RelativeWorkRebarPosition.TopLeft);
                    preferredPositions.Add(RelativeWorkRebarPosition.Top);
                    preferredPositions.Add(RelativeWorkRebarPosition.TopRight);
                }
                else if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    preferredPositions.Add(RelativeWorkRebarPosition.TopLeft);
                    preferredPositions.Add(RelativeWorkRebarPosition.Left);
                    preferredPositions.Add(RelativeWorkRebarPosition.BottomLeft);
                }

                if (preferredPositions.Count == 1 && preferredPositions[0] == RelativeWorkRebarPosition.Undefined)
                    return false;

                // Undefined stays in the list only as a marker and is skipped here, so only the
                // corner and side rods are candidates.
                var availablePreferredPositions = preferredPositions
                    .Where(p => p != RelativeWorkRebarPosition.Undefined)
                    .SelectMany(p => GetRebarNumbersOfPositionExcept(p, usedRebarNumbersOfSameDefinition)).ToList();
                // No free rod in any preferred position means no place for a new two-rod shape.
                if (!availablePreferredPositions.Any())
                    return false;

                // Candidates keep the order of the position list and, within a position, the order
                // of RebarsData, so a free TopLeft rod wins over any Top rod.
                var coveredNumber = availablePreferredPositions.First();
                // The opposite rod has the same IntegerNumber. For a horizontal shape
                // isBottomToTop is true, so TopLeft pairs with BottomLeft and Top with Bottom; a
                // vertical shape pairs TopLeft with TopRight and Left with Right. When no such rod
                // exists, First inside GetPairWorkRebarNumber throws.
                var pairNumber = GetPairCoveredRebarNumber(coveredNumber, Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal);
                // For these two image names both enclosed rods must have the same diameter; a
                // difference above 0.01, for example 12 against 16, rejects the start.
                if (Definition.ImageName == TransverseShapeImageName.All_Horizontal
                    || Definition.ImageName == TransverseShapeImageName.All_Vertical)
                {
                    if (Abs(coveredNumber.RebarData.Diameter - pairNumber.RebarData.Diameter) > 0.01)
                        return false;
                }

                // Order matters: index 0 is the chosen rod and index 1 its opposite, the same
                // layout MoveTwoShaped rebuilds later.
                CoveredRodsNumbers.Add(coveredNumber);
                CoveredRodsNumbers.Add(pairNumber);
                // Move and stretch data are built from the new covered rods before the curves are
                // generated; every successful branch keeps this order.
                InitMoveData();
                InitStretchData();
                DrawingData.GenerateCurves(null);
                return true;
            }

            if (Definition.Coverage == TransverseShapeCoverage.Three)
            {
                // first is the side that supplies the two end rods and second the side whose
                // middle rod is enclosed: Top with Left for horizontal, Left with Bottom for
                // vertical.
                RelativeWorkRebarPosition first = RelativeWorkRebarPosition.Undefined;
                RelativeWorkRebarPosition second = RelativeWorkRebarPosition.Undefined;
                if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    first = RelativeWorkRebarPosition.Top;
                    second = RelativeWorkRebarPosition.Left;
                }
                else if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    first = RelativeWorkRebarPosition.Left;
                    second = RelativeWorkRebarPosition.Bottom;
                }

                // An orientation that is neither horizontal nor vertical leaves both positions
                // Undefined and cannot be initialized.
                if (first == RelativeWorkRebarPosition.Undefined || second == RelativeWorkRebarPosition.Undefined)
                    return false;

                WorkRebarNumber middle = null;
                bool hasError = false;
                var m = GetRebarNumbersOfPosition(second).ToList();
                // A middle rod exists only when the side has an odd count: with 5 rods m.Count / 2
                // is 2, the exact centre. An empty or even side sets hasError and switches to the
                // opposite side below.
                if (!m.Any() || m.Count % 2 == 0)
                {
                    hasError = true;
                }
                else
                {
                    middle = m.ElementAt(m.Count / 2);
                    // A middle rod already enclosed by a shape of the same definition also counts
                    // as taken; rods are compared by DisplayNumber.
                    if (usedRebarNumbersOfSameDefinition.Any(r => r.DisplayNumber == middle.DisplayNumber))
                    {
                        hasError = true;
                    }
                }

                if (hasError)
                {
                    // Fallback to the opposite side, Right for horizontal and Top for vertical,
                    // with the same odd-count and not-used tests and no further fallback.
                    second = Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal
                        ? RelativeWorkRebarPosition.Right
                        : RelativeWorkRebarPosition.Top;
                    m = GetRebarNumbersOfPosition(second).ToList();
                    if (!m.Any() || m.Count % 2 == 0)
                        return false;
                    middle = m.ElementAt(m.Count / 2);
                    if (usedRebarNumbersOfSameDefinition.Any(r => r.DisplayNumber == middle.DisplayNumber))
                    {
                        return false;
                    }
                }

                var first3 = middle;

                var intFirst = GetRebarNumbersOfPosition(first).ToList();
                if (!intFirst.Any())
                    return false;
                // The end rod is the first rod of the end side, or its last rod when the fallback
                // side supplied the middle. Its opposite comes from the one-argument pair lookup,
                // for example Top rod 2 to Bottom rod 2.
                var last = hasError ? intFirst.Last() : intFirst.First();
                var pairFirst = GetPairCoveredRebarNumber(last);
                // Layout [end, middle, opposite end]: the move commands replace index 1, while
                // StretchThreeShaped replaces indexes 0 and 2.
                CoveredRodsNumbers.Add(last);
                CoveredRodsNumbers.Add(first3);
                CoveredRodsNumbers.Add(pairFirst);
                InitMoveData();
                InitStretchData();
                DrawingData.GenerateCurves(null);
                return true;
            }

            if (Definition.Coverage == TransverseShapeCoverage.Four)
            {
                return TryInitializeFour();
            }

            // Any other coverage, All included, is not initialized here and reports false.
            return false;
        }

        private bool TryInitializeFour()
        {
            // Girth45 shapes use their own fixed middle-of-side choice instead of the axis search.
            if (Definition.ImageName == TransverseShapeImageName.Horizontal_Girth45)
                return TryInitializeFourGirth45();
            var axis = GetFourAnchorAxis();
            // Two distinct anchors are needed, so an axis with fewer than two rods gives no
            // four-rod shape.
            if (axis.Count < 2)
                return false;
            // Anchor pairs held by other four-rod shapes of the same orientation are skipped, so
            // this shape does not start on a pair already taken.
            var usedPairs = GetUsedFourAnchorPairKeys();
            // Spans are tried from the widest down and left to right within a span: with 4 axis
            // rods the order is (0,3), (0,2), (1,3), (0,1), (1,2), (2,3), and the first free pair
            // wins.
            for (int d = axis.Count - 1; d >= 1; d--)
            {
                for (int i = 0; i + d < axis.Count; i++)
                {
                    int j = i + d;
                    if (usedPairs.Contains(MakeAnchorPairKey(axis[i], axis[j])))
                        continue;
                    // Rods enter as [low anchor, its pair, high anchor, its pair], so index 0 lies
                    // before index 2 on the axis, which InitFourMoveData and InitFourStretchData
                    // rely on when they compute the span.
                    AddFourCoveredRods(axis[i], axis[j]);
                    InitMoveData();
                    InitStretchData();
                    DrawingData.GenerateCurves(null);
                    return true;
                }
            }

            return false;
        }

        private bool TryInitializeFourGirth45()
        {
            var lefts = GetRebarNumbersOfPosition(RelativeWorkRebarPosition.Left).ToList();
            if (!lefts.Any())
                return false;
            // The middle Left rod is taken at Count / 2: with 3 rods index 1, with 4 rods index 2,
            // the second of the two central ones.
            var left = lefts.ElementAt(lefts.Count / 2);
            // Its opposite comes from the one-argument lookup, Left to Right with the same
            // IntegerNumber; the Top rod below is paired with its Bottom rod in the same way.
            var leftPair = GetPairCoveredRebarNumber(left);

            var tops = GetRebarNumbersOfPosition(RelativeWorkRebarPosition.Top).ToList();
            if (!tops.Any())
                return false;
            var t = tops.ElementAt(tops.Count / 2);
            var tPair = GetPairCoveredRebarNumber(t);

            // The order left, top, left pair, top pair is what IsRectangularGirth relies on: it
            // compares the diagonal 0–2 with the diagonal 1–3.
            CoveredRodsNumbers.Add(left);
            CoveredRodsNumbers.Add(t);
            CoveredRodsNumbers.Add(leftPair);
            CoveredRodsNumbers.Add(tPair);
            InitMoveData();
            InitStretchData();
            DrawingData.GenerateCurves(null);
            return true;
        }

        /// <summary>
        /// Обновляет список номеров обхватываемых стержней доступными (с учетом контактности и по радиусам фиксированных верхних/нижних/крайних стержней).
        /// Должен вызываться каждый раз при повторном показе формы создания хомута, т.к. могли появиться новые стержни (точнее - новые позиции в ревит).
        /// </summary>
        /// Возвращает true - если все хорошо, и false - если что-то пошло не так (такого не должно быть)
        public bool TryRecalculateConstraints()
        {
            try
            {
                // Rod numbers present in the current layout, compared by DisplayNumber because the
                // covered rods may be older objects from an earlier call.
                var currentNumbers = RebarsData.Select(r => r.Number.DisplayNumber).ToList();
                // If any covered rod no longer exists the shape cannot be kept, and false is
                // returned before any list is touched; shapes with All coverage skip this check.
                if (Definition.Coverage != TransverseShapeCoverage.All &&
                    CoveredRodsNumbers.Any(n => !currentNumbers.Contains(n.DisplayNumber)))
                    return false;
                // Lists and curves are rebuilt from the current layout; this is the one place here
                // that passes circle-hook start rods to GenerateCurves, every other caller passes
                // null.
                InitMoveData();
                InitStretchData();
                DrawingData.GenerateCurves(GetRebarNumbersForCircleHooks());
                return true;
            }
            catch (Exception exception)
            {
                // Any exception is reported in the exception box and turned into false rather than
                // propagated.
                exception.ShowInExceptionBox();
                return false;
            }
        }

        /// <summary>
        /// Изменяет данные о типоразмере арматурного стержня при изменениии вида отгиба и диаметра стержня
        /// </summary>
        protected void ChangeRebarBarTypeWrapperByDefinition()
        {
            // All ten HasShape flags are cleared first, so after the branch below only the flags
            // of the current named shape are set.
            RebarBarTypeWrapper.StraightShapeAndHook.HasShape = false;

            RebarBarTypeWrapper.CShapedRevitHookShapeAndHook.HasShape = false;
            RebarBarTypeWrapper.CShapedHookInSketchShapeAndHook.HasShape = false;

            RebarBarTypeWrapper.SShapedRevitHookShapeAndHook.HasShape = false;
            RebarBarTypeWrapper.SShapedHookInSketchShapeAndHook.HasShape = false;

            RebarBarTypeWrapper.CircleShapeAndHook.HasShape = false;
            RebarBarTypeWrapper.SpiralShapeAndHook.HasShape = false;
            RebarBarTypeWrapper.GirthShapeAndHook.HasShape = false;
            RebarBarTypeWrapper.TriangularShapeAndHook.HasShape = false;
            RebarBarTypeWrapper.RhombusShapeAndHook.HasShape = false;
            // The named shape depends on both the definition image and the hook type, which is why
            // the HookType setter calls this method.
            var namedShape = TransverseShapeUtils.ToNamedShape(Definition.ImageName, HookType);
            if (namedShape == RebarNamedShape.Straight)
            {
                // Straight, sketch-hook C and S shapes and Spiral set only HasShape; the other
                // branches also set HasHook.
                RebarBarTypeWrapper.StraightShapeAndHook.HasShape = true;
            }
            else if (namedShape == RebarNamedShape.CShapedWithRevitHook)
            {
                RebarBarTypeWrapper.CShapedRevitHookShapeAndHook.HasShape = true;
                RebarBarTypeWrapper.CShapedRevitHookShapeAndHook.HasHook = true;
            }
            else if (namedShape == RebarNamedShape.CShapedWithSketchHook)
            {
                RebarBarTypeWrapper.CShapedHookInSketchShapeAndHook.HasShape = true;
            }
            else if (namedShape == RebarNamedShape.SShapedWithRevitHook)
            {
                RebarBarTypeWrapper.SShapedRevitHookShapeAndHook.HasShape = true;
                RebarBarTypeWrapper.SShapedRevitHookShapeAndHook.HasHook = true;
            }
            else if (namedShape == RebarNamedShape.SShapedWithSketchHook)
            {
                RebarBarTypeWrapper.SShapedHookInSketchShapeAndHook.HasShape = true;
            }
            else if (namedShape == RebarNamedShape.Circle)
            {
                RebarBarTypeWrapper.CircleShapeAndHook.HasShape = true;
                RebarBarTypeWrapper.CircleShapeAndHook.HasHook = true;
            }
            else if (namedShape == RebarNamedShape.Spiral)
            {
                RebarBarTypeWrapper.SpiralShapeAndHook.HasShape = true;
            }
            else if (namedShape == RebarNamedShape.Girth)
            {
                RebarBarTypeWrapper.GirthShapeAndHook.HasShape = true;
                RebarBarTypeWrapper.GirthShapeAndHook.HasHook = true;
            }
            else if (namedShape == RebarNamedShape.Triangular)
            {
                RebarBarTypeWrapper.TriangularShapeAndHook.HasShape = true;
                RebarBarTypeWrapper.TriangularShapeAndHook.HasHook = true;
            }
            else if (namedShape == RebarNamedShape.Rhombus)
            {
                // Rhombus enables the girth shape as well as its own, both with hooks.
                RebarBarTypeWrapper.GirthShapeAndHook.HasShape = true;
                RebarBarTypeWrapper.GirthShapeAndHook.HasHook = true;
                RebarBarTypeWrapper.RhombusShapeAndHook.HasShape = true;
                RebarBarTypeWrapper.RhombusShapeAndHook.HasHook = true;
            }
        }

        /// <summary>
        /// Инициализация данных для перемещения
        /// </summary>
        public void InitMoveData()
        {
            // All move lists are emptied first, so a shape for which no branch below adds anything
            // ends with every CanMove flag false.
            ClearAllMoveLists();
            var usedRebarNumbersOfSameDefinition = GetUsedRebarNumbersOfSameDefinition().ToList();
            if (Definition.Coverage == TransverseShapeCoverage.Two)
            {
                // As in TryInitialize, a two-rod shape treats rods held by four-rod shapes as
                // taken.
                usedRebarNumbersOfSameDefinition.AddRange(GetUsedRebarNumbersOfCoverage(TransverseShapeCoverage.Four));
                if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    var preferredPositions = new List<RelativeWorkRebarPosition>
                    {
                        RelativeWorkRebarPosition.TopLeft, RelativeWorkRebarPosition.Top, RelativeWorkRebarPosition.TopRight
                    };
                    // Free rods of the top row in the order TopLeft, Top, TopRight.
                    var availablePreferredPositions = preferredPositions.SelectMany(p => GetRebarNumbersOfPositionExcept(p, usedRebarNumbersOfSameDefinition)).ToList();
                    if (availablePreferredPositions.Any())
                    {
                        // A free TopLeft rod is the furthest candidate on the left and is added
                        // first, so Last reaches it only after every Top rod.
                        var left = availablePreferredPositions.FirstOrDefault(n => n.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopLeft);
                        if (left != null)
                            _moveLeftNumbers.Add(left);
                        // Only Top rods remain here, sorted by IntegerNumber; the code treats a
                        // smaller number as lying further left.
                        var tmpIntArray = availablePreferredPositions
                            .Where(n => n.RebarData.RelativeWorkRebarPosition != RelativeWorkRebarPosition.TopLeft
                                        && n.RebarData.RelativeWorkRebarPosition !=
                                        RelativeWorkRebarPosition.TopRight).OrderBy(i => i.IntegerNumber);
                        // The rod currently enclosed on the top row; First throws if
                        // CoveredRodsNumbers holds none at these positions.
                        var coveredNumber = GetCoveredNumber(preferredPositions);
                        // From a corner every free Top rod lies on one side; from a middle rod the
                        // free rods split by number. Example: covered Top rod 3, free Top rods 2
                        // and 4, plus free TopLeft and TopRight: left list [TopLeft, 2], right
                        // list [4, TopRight], so MoveLeft takes 2 through Last and MoveRight takes
                        // 4 through First.
                        if (coveredNumber.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopLeft)
                        {
                            _moveRightNumbers.AddRange(tmpIntArray);
                        }
                        else if (coveredNumber.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopRight)
                        {
                            _moveLeftNumbers.AddRange(tmpIntArray);
                        }
                        else
                        {
                            foreach (var workRebarNumber in tmpIntArray)
                            {
                                if (workRebarNumber.IntegerNumber < coveredNumber.IntegerNumber)
                                    _moveLeftNumbers.Add(workRebarNumber);
                                else if (workRebarNumber.IntegerNumber > coveredNumber.IntegerNumber)
                                    _moveRightNumbers.Add(workRebarNumber);
                            }
                        }

                        // A free TopRight rod is appended last, so it is the furthest candidate on
                        // the right.
                        var right = availablePreferredPositions.FirstOrDefault(n => n.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopRight);
                        if (right != null)
                            _moveRightNumbers.Add(right);
                    }
                }
                else if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    // Vertical shapes walk the left column with the same scheme, down and up
                    // replacing left and right.
                    var preferredPositions =
                        new List<RelativeWorkRebarPosition>
                        {
                            RelativeWorkRebarPosition.TopLeft, RelativeWorkRebarPosition.Left,
                            RelativeWorkRebarPosition.BottomLeft
                        };
                    var availablePreferredPositions = preferredPositions
                        .SelectMany(p => GetRebarNumbersOfPositionExcept(p, usedRebarNumbersOfSameDefinition)).ToList();
                    if (availablePreferredPositions.Any())
                    {
                        // The variable named top holds the free BottomLeft rod; it goes first into
                        // the down list, so Last reaches it only after every Left rod below.
                        var top = availablePreferredPositions.FirstOrDefault(n => n.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.BottomLeft);
                        if (top != null)
                            _moveDownNumbers.Add(top);
                        // Only Left rods remain, sorted by IntegerNumber; a smaller number is
                        // treated as lower.
                        var tmpIntArray = availablePreferredPositions
                            .Where(n =>
                                n.RebarData.RelativeWorkRebarPosition !=
                                RelativeWorkRebarPosition.TopLeft
                                && n.RebarData.RelativeWorkRebarPosition !=
                                RelativeWorkRebarPosition.BottomLeft).OrderBy(i => i.IntegerNumber);
                        var coveredNumber = GetCoveredNumber(preferredPositions);
                        // From TopLeft every free Left rod lies below, from BottomLeft every one
                        // lies above; otherwise they split by number around the covered rod.
                        if (coveredNumber.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopLeft)
                        {
                            _moveDownNumbers.AddRange(tmpIntArray);
                        }
                        else if (coveredNumber.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.BottomLeft)
                        {
                            _moveUpNumbers.AddRange(tmpIntArray);
                        }
                        else
                        {
                            foreach (var workRebarNumber in tmpIntArray)
                            {
                                if (workRebarNumber.IntegerNumber < coveredNumber.IntegerNumber)
                                    _moveDownNumbers.Add(workRebarNumber);
                                else if (workRebarNumber.IntegerNumber > coveredNumber.IntegerNumber)
                                    _moveUpNumbers.Add(workRebarNumber);
                            }
                        }

                        // The free TopLeft rod, held in the variable bottom, closes the up list as
                        // its furthest entry.
                        var bottom = availablePreferredPositions.FirstOrDefault(n => n.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopLeft);
                        if (bottom != null)
                            _moveUpNumbers.Add(bottom);
                    }
                }
            }
            else if (Definition.Coverage == TransverseShapeCoverage.Three)
            {
                // Three-rod shapes move only their middle rod, flipping it to the opposite side
                // with the same IntegerNumber: a Left middle can go right, otherwise the Right
                // middle can go left, and First throws if the middle is on neither side.
                if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    var middle = CoveredRodsNumbers.FirstOrDefault(c => c.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Left);
                    if (middle != null)
                    {
                        _moveRightNumbers.Add(GetPairWorkRebarNumber(middle));
                    }
                    else
                    {
                        middle = CoveredRodsNumbers.First(c => c.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Right);
                        _moveLeftNumbers.Add(GetPairWorkRebarNumber(middle));
                    }
                }
                else if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    // Vertical three-rod shapes do the same between Bottom (can go up) and Top
                    // (can go down).
                    var middle = CoveredRodsNumbers.FirstOrDefault(c => c.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Bottom);
                    if (middle != null)
                    {
                        _moveUpNumbers.Add(GetPairWorkRebarNumber(middle));
                    }
                    else
                    {
                        middle = CoveredRodsNumbers.First(c => c.RebarData.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top);
                        _moveDownNumbers.Add(GetPairWorkRebarNumber(middle));
                    }
                }
            }
            else if (Definition.Coverage == TransverseShapeCoverage.Four)
            {
                InitFourMoveData();
            }
            // The Can properties read the lists directly, so they must be re-announced after every
            // rebuild.
            RaiseCanMove();
        }

        private void InitFourMoveData()
        {
            // Girth45 shapes and shapes with fewer than four rods get no four-rod move candidates.
            if (Definition.ImageName == TransverseShapeImageName.Horizontal_Girth45 || CoveredRodsNumbers.Count < 4)
                return;
            // The axis is rebuilt on each call, since corner rods drop out of it once a two-rod
            // shape encloses a rod at that corner.
            var axis = GetFourAnchorAxis();
            int i = IndexOnAxis(axis, CoveredRodsNumbers[0]);
            int j = IndexOnAxis(axis, CoveredRodsNumbers[2]);
            // An anchor no longer found on the axis leaves all move lists empty.
            if (i < 0 || j < 0)
                return;
            // d is the span between the anchors and every four-rod move keeps it: only the start l
            // changes, and the partner anchor sits at l + d.
            int d = j - i;
            var usedPairs = GetUsedFourAnchorPairKeys();
            bool horz = Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal;
            // Horizontal shapes fill the left and right lists, vertical ones the down and up
            // lists; each girth list stores the partner anchor at the same index as its move list.
            var lowList = horz ? _moveLeftNumbers : _moveDownNumbers;
            var lowGirthList = horz ? _moveLeftGirthPairNumbers : _moveDownGirthPairNumbers;
            var highList = horz ? _moveRightNumbers : _moveUpNumbers;
            var highGirthList = horz ? _moveRightGirthPairNumbers : _moveUpGirthPairNumbers;
            // Example: 5 axis rods, anchors at 1 and 3, so d = 2; l runs 0 to 2 and skips 1,
            // giving low pair (0,2) and high pair (2,4), unless another shape already holds that
            // pair.
            for (int l = 0; l + d < axis.Count; l++)
            {
                if (l == i)
                    continue;
                int r = l + d;
                if (usedPairs.Contains(MakeAnchorPairKey(axis[l], axis[r])))
                    continue;
                // Because l rises, the low lists end with the pair nearest the current one and the
                // high lists start with it, matching the Last and First reads in the move
                // commands.
                if (l < i)
                {
                    lowList.Add(axis[l]);
                    lowGirthList.Add(axis[r]);
                }
                else
                {
                    highList.Add(axis[l]);
                    highGirthList.Add(axis[r]);
                }
            }
        }

        /// <summary>
        /// Инициализация данных для растягивания
        /// </summary>
        public void InitStretchData()
        {
            // All stretch lists are emptied first; two-rod shapes never get stretch candidates.
            ClearAllStretchLists();
            if (Definition.Coverage == TransverseShapeCoverage.Three)
            {
                if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    var preferredPosition = RelativeWorkRebarPosition.Top;

                    // Free Top rods not already in this shape are the candidate new ends, sorted
                    // by IntegerNumber and split around the covered Top rod. Example: Top rods 1
                    // to 5 with 3 covered give left [1, 2] and right [4, 5], so StretchLeft takes
                    // 2 and StretchRight takes 4.
                    var tmpArray = GetRebarNumbersOfPositionExcept(preferredPosition, CoveredRodsNumbers).ToList();
                    if (tmpArray.Any())
                    {
                        var tmpIntArray = tmpArray.OrderBy(i => i.IntegerNumber);
                        // The covered Top rod is found by its RelativePosition; First throws if no
                        // covered rod is there.
                        var tmpInt = GetCoveredNumber(RelativeWorkRebarPosition.Top).IntegerNumber;
                        foreach (var workRebarNumber in tmpIntArray)
                        {
                            if (workRebarNumber.IntegerNumber < tmpInt)
                                _stretchLeftNumbers.Add(workRebarNumber);
                            else if (workRebarNumber.IntegerNumber > tmpInt)
                                _stretchRightNumbers.Add(workRebarNumber);
                        }
                    }
                }
                else if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    // Vertical three-rod shapes split the free Left rods the same way, lower
                    // numbers going to the down list.
                    var preferredPosition = RelativeWorkRebarPosition.Left;

                    var tmpArray = GetRebarNumbersOfPositionExcept(preferredPosition, CoveredRodsNumbers).ToList();
                    if (tmpArray.Any())
                    {
                        var tmpIntArray = tmpArray.OrderBy(i => i.IntegerNumber);
                        var tmpInt = GetCoveredNumber(RelativeWorkRebarPosition.Left).IntegerNumber;
                        foreach (var workRebarNumber in tmpIntArray)
                        {
                            if (workRebarNumber.IntegerNumber < tmpInt)
                                _stretchDownNumbers.Add(workRebarNumber);
                            else if (workRebarNumber.IntegerNumber > tmpInt)
                                _stretchUpNumbers.Add(workRebarNumber);
                        }
                    }
                }
            }
            else if (Definition.Coverage == TransverseShapeCoverage.Four)
            {
                InitFourStretchData();
            }
            RaiseCanStretch();
        }

        private void InitFourStretchData()
        {
            // Same guard as InitFourMoveData: no four-rod stretch candidates for Girth45 or for
            // fewer than four rods.
            if (Definition.ImageName == TransverseShapeImageName.Horizontal_Girth45 || CoveredRodsNumbers.Count < 4)
                return;
            var axis = GetFourAnchorAxis();
            int i = IndexOnAxis(axis, CoveredRodsNumbers[0]);
            int j = IndexOnAxis(axis, CoveredRodsNumbers[2]);
            if (i < 0 || j < 0)
                return;
            // Stretching keeps anchor 0 fixed and only moves the second anchor, so candidates are
            // rods after index i on the axis, skipping j itself and any pair (i, l) held by
            // another shape.
            var usedPairs = GetUsedFourAnchorPairKeys();
            bool horz = Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal;
            var lowList = horz ? _stretchLeftNumbers : _stretchDownNumbers;
            var highList = horz ? _stretchRightNumbers : _stretchUpNumbers;
            // Example: 5 axis rods with anchors at 1 and 3: l = 2 goes to the low list (narrower)
            // and l = 4 to the high list (wider).
            for (int l = i + 1; l < axis.Count; l++)
            {
                if (l == j)
                    continue;
                if (usedPairs.Contains(MakeAnchorPairKey(axis[i], axis[l])))
                    continue;
                // Both lists fill in rising order, so the low list's Last entry and the high
                // list's First entry are the ones nearest the current second anchor.
                if (l < j)
                    lowList.Add(axis[l]);
                else
                    highList.Add(axis[l]);
            }
        }

        /// <summary>
        /// Получает объект сохранения
        /// </summary>
        public TransverseShapeSdo GetSaveDataObject()
           => new TransverseShapeSdo
           {
                Definition = Definition.GetSaveDataObject(),
                RebarBarTypeWrapper = RebarBarTypeWrapper,
                HookType = HookType,
                SpiralPitch = SpiralPitch,
                SpiralRebarRadiusConstraintParameterName = SpiralRebarRadiusConstraintParameterName,
                Parameters = Parameters,
                CoveredRodsNumbers = CoveredRodsNumbers.Select(n => n.DisplayNumber).ToList()
           };

        /// <summary>
        /// Признак является ли четыре позиции прямоугольным обхватом
        /// </summary>
        public bool IsRectangularGirth()
        {
            // Only a Girth45 shape with exactly four covered rods can qualify; any other shape
            // reports false.
            if (Definition.ImageName == TransverseShapeImageName.Horizontal_Girth45
                && CoveredRodsNumbers.Count == 4)
            {
                var rebar0ColumnCenterOffset = CoveredRodsNumbers[0].RebarData.FromColumnCenterOffset;
                var rebar2ColumnCenterOffset = CoveredRodsNumbers[2].RebarData.FromColumnCenterOffset;
                var rebar1ColumnCenterOffset = CoveredRodsNumbers[1].RebarData.FromColumnCenterOffset;
                var rebar3ColumnCenterOffset = CoveredRodsNumbers[3].RebarData.FromColumnCenterOffset;
                var length1 = rebar0ColumnCenterOffset.DistanceTo(rebar2ColumnCenterOffset);
                var length2 = rebar1ColumnCenterOffset.DistanceTo(rebar3ColumnCenterOffset);
                // Offsets are taken from the column centre and the two lengths must agree within
                // 0.1: lengths 500 and 500.05 pass, 500 and 500.2 do not.
                return Abs(length1 - length2) < 0.1;
            }

            return false;
        }

        private void MoveLeft()
        {
            try
            {
                // Last is the left candidate nearest the current position, given the fill order in
                // InitMoveData; an empty list throws, and the catch below shows the error.
                var newNumber = _moveLeftNumbers.Last();

                // Two-rod horizontal shapes rebuild both rods, three-rod shapes replace only the
                // middle at index 1, and four-rod horizontal shapes replace both anchors, taking
                // the second from the girth list so the span stays the same.
                if (Definition.Coverage == TransverseShapeCoverage.Two)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                    {
                        MoveTwoShaped(newNumber, Definition.ShapeOrientation);
                    }
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Three)
                {
                    CoveredRodsNumbers[1] = newNumber;
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                    {
                        CoveredRodsNumbers[0] = newNumber;
                        // isBottomToTop true pairs a top-row anchor with the bottom-row rod of the
                        // same number, for example TopLeft with BottomLeft.
                        CoveredRodsNumbers[1] = GetPairCoveredRebarNumber(CoveredRodsNumbers[0], true);
                        CoveredRodsNumbers[2] = _moveLeftGirthPairNumbers.Last();
                        CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], true);
                    }
                }

                // Redraw first, then rebuild stretch and move data of every shape in Shapes, since
                // the rods this shape now holds or has freed change the candidates of the others.
                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void MoveRight()
        {
            try
            {
                // First is the nearest right candidate, because the right list is filled in rising
                // order.
                var newNumber = _moveRightNumbers.First();

                if (Definition.Coverage == TransverseShapeCoverage.Two)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                    {
                        MoveTwoShaped(newNumber, Definition.ShapeOrientation);
                    }
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Three)
                {
                    CoveredRodsNumbers[1] = newNumber;
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                    {
                        CoveredRodsNumbers[0] = newNumber;
                        CoveredRodsNumbers[1] = GetPairCoveredRebarNumber(CoveredRodsNumbers[0], true);
                        CoveredRodsNumbers[2] = _moveRightGirthPairNumbers.First();
                        CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], true);
                    }
                }

                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void MoveUp()
        {
            try
            {
                // First is the nearest candidate above, because the up list is filled in rising
                // order.
                var newNumber = _moveUpNumbers.First();

                if (Definition.Coverage == TransverseShapeCoverage.Two)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                    {
                        MoveTwoShaped(newNumber, Definition.ShapeOrientation);
                    }
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Three)
                {
                    CoveredRodsNumbers[1] = newNumber;
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                    {
                        CoveredRodsNumbers[0] = newNumber;
                        // isBottomToTop false pairs a left-column anchor with the right-column rod
                        // of the same number, for example BottomLeft with BottomRight.
                        CoveredRodsNumbers[1] = GetPairCoveredRebarNumber(CoveredRodsNumbers[0], false);
                        CoveredRodsNumbers[2] = _moveUpGirthPairNumbers.First();
                        CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], false);
                    }
                }

                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void MoveDown()
        {
            try
            {
                // Last is the nearest candidate below, because the down list is filled in rising
                // order.
                var newNumber = _moveDownNumbers.Last();

                if (Definition.Coverage == TransverseShapeCoverage.Two)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                    {
                        MoveTwoShaped(newNumber, Definition.ShapeOrientation);
                    }
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Three)
                {
                    CoveredRodsNumbers[1] = newNumber;
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four)
                {
                    if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                    {
                        CoveredRodsNumbers[0] = newNumber;
                        CoveredRodsNumbers[1] = GetPairCoveredRebarNumber(CoveredRodsNumbers[0], false);
                        CoveredRodsNumbers[2] = _moveDownGirthPairNumbers.Last();
                        CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], false);
                    }
                }

                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void MoveTwoShaped(WorkRebarNumber newNumber, TransverseShapeOrientation orientation)
        {
            // Clear and re-add rebuild the [rod, opposite] layout; each step raises
            // CollectionChanged, which also refreshes the displayed numbers.
            CoveredRodsNumbers.Clear();
            CoveredRodsNumbers.Add(newNumber);
            CoveredRodsNumbers.Add(GetPairCoveredRebarNumber(newNumber, orientation == TransverseShapeOrientation.Horizontal));
        }

        private void StretchLeft()
        {
            try
            {
                // Three-rod horizontal shapes replace both end rods; four-rod horizontal shapes
                // move only the second anchor at index 2 and its pair at index 3, leaving anchor 0
                // fixed.
                if (Definition.Coverage == TransverseShapeCoverage.Three &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    StretchThreeShaped(_stretchLeftNumbers.Last());
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    CoveredRodsNumbers[2] = _stretchLeftNumbers.Last();
                    CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], true);
                }

                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void StretchRight()
        {
            try
            {
                // First is the nearest candidate on the right, as in MoveRight.
                var newNumber = _stretchRightNumbers.First();

                if (Definition.Coverage == TransverseShapeCoverage.Three &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    StretchThreeShaped(newNumber);
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
                {
                    CoveredRodsNumbers[2] = newNumber;
                    CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], true);
                }

                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void StretchUp()
        {
            try
            {
                // First is the nearest candidate above; vertical shapes use the pairing with
                // isBottomToTop false.
                var newNumber = _stretchUpNumbers.First();
                if (Definition.Coverage == TransverseShapeCoverage.Three &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    StretchThreeShaped(newNumber);
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    CoveredRodsNumbers[2] = newNumber;
                    CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], false);
                }

                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void StretchDown()
        {
            try
            {
                // Last is the nearest candidate below; only vertical three- and four-rod shapes
                // react to this command.
                if (Definition.Coverage == TransverseShapeCoverage.Three &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    StretchThreeShaped(_stretchDownNumbers.Last());
                }
                else if (Definition.Coverage == TransverseShapeCoverage.Four &&
                    Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
                {
                    CoveredRodsNumbers[2] = _stretchDownNumbers.Last();
                    CoveredRodsNumbers[3] = GetPairCoveredRebarNumber(CoveredRodsNumbers[2], false);
                }

                DrawingData.GenerateCurves(null);
                ReInitAllShapesStretchData();
                ReInitAllShapesMoveData();
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        private void StretchThreeShaped(WorkRebarNumber workRebarNumber)
        {
            // The middle rod at index 1 stays; the new end at index 0 and its opposite at index 2
            // share an IntegerNumber, for example Top rod 2 with Bottom rod 2.
            var pairRebarNumber = GetPairCoveredRebarNumber(workRebarNumber);

            CoveredRodsNumbers[0] = workRebarNumber;
            CoveredRodsNumbers[2] = pairRebarNumber;
        }

        private void ClearAllMoveLists()
        {
            // Girth lists are cleared together with their move lists so their indexes stay
            // aligned.
            _moveLeftNumbers.Clear();
            _moveLeftGirthPairNumbers.Clear();
            _moveRightNumbers.Clear();
            _moveRightGirthPairNumbers.Clear();
            _moveUpNumbers.Clear();
            _moveUpGirthPairNumbers.Clear();
            _moveDownNumbers.Clear();
            _moveDownGirthPairNumbers.Clear();
        }

        private void ClearAllStretchLists()
        {
            _stretchLeftNumbers.Clear();
            _stretchRightNumbers.Clear();
            _stretchUpNumbers.Clear();
            _stretchDownNumbers.Clear();
        }

        private void RaiseCanMove()
        {
            // The Can properties have no notifications of their own, so these calls are what
            // refreshes bound controls after the lists change.
            OnPropertyChanged(nameof(CanMoveLeft));
            OnPropertyChanged(nameof(CanMoveRight));
            OnPropertyChanged(nameof(CanMoveUp));
            OnPropertyChanged(nameof(CanMoveDown));
        }

        private void RaiseCanStretch()
        {
            OnPropertyChanged(nameof(CanStretchLeft));
            OnPropertyChanged(nameof(CanStretchRight));
            OnPropertyChanged(nameof(CanStretchUp));
            OnPropertyChanged(nameof(CanStretchDown));
        }

        private IList<WorkRebarNumber> GetUsedRebarNumbersOfSameDefinition()
        {
            // Rods enclosed by every shape of the same orientation and coverage, de-duplicated by
            // DisplayNumber; if this shape is in Shapes, its own rods are included.
            var numbers = Shapes
                .Where(s => s.Definition.ShapeOrientation == Definition.ShapeOrientation && s.Definition.Coverage == Definition.Coverage)
                .SelectMany(s => s.CoveredRodsNumbers);
            numbers = numbers.DistinctBy(n => n.DisplayNumber);

            return numbers.ToList();
        }

        private IList<WorkRebarNumber> GetUsedRebarNumbersOfCoverage(TransverseShapeCoverage coverage)
        {
            // Unlike the method above, orientation is ignored here: every shape of the given
            // coverage counts.
            var numbers = Shapes
                .Where(s => s.Definition.Coverage == coverage)
                .SelectMany(s => s.CoveredRodsNumbers);
            numbers = numbers.DistinctBy(n => n.DisplayNumber);

            return numbers.ToList();
        }

        private IList<WorkRebarNumber> GetUsedRebarNumbersTwoShapedCoverage(bool onlyCorner)
        {
            var numbers = Shapes
                .Where(s => s.Definition.Coverage == TransverseShapeCoverage.Two)
                .SelectMany(s => s.CoveredRodsNumbers);
            // With onlyCorner the result is limited to corner rods; GetFourAnchorAxis asks for all
            // of them.
            if (onlyCorner)
            {
                var corners = numbers.Where(n => n.RebarData.IsCornerRebar);
                return corners.DistinctBy(n => n.DisplayNumber).ToList();
            }
            else
            {
                numbers = numbers.DistinctBy(n => n.DisplayNumber);

                return numbers.ToList();
            }
        }

        /// <summary>
        /// Horizontal four-rod shapes pair each top-row anchor with the bottom row, vertical ones
        /// pair left-column anchors with the right column.
        /// </summary>
        private bool FourPairsBottomToTop =>
            Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal;

        private IList<WorkRebarNumber> GetFourAnchorAxis()
        {
            // A corner position joins the axis only when no two-rod shape encloses any rod at that
            // position, so a corner held by a two-rod shape cannot become a four-rod anchor.
            var existing = GetUsedRebarNumbersTwoShapedCoverage(false).ToList();
            var axis = new List<WorkRebarNumber>();
            // Axis order is TopLeft, Top, TopRight for horizontal and BottomLeft, Left, TopLeft
            // for vertical, each position in RebarsData order; these indexes define the low and
            // high sides for the move and stretch lists.
            if (Definition.ShapeOrientation == TransverseShapeOrientation.Horizontal)
            {
                if (existing.All(n => n.RelativePosition != RelativeWorkRebarPosition.TopLeft))
                    axis.AddRange(GetRebarNumbersOfPosition(RelativeWorkRebarPosition.TopLeft));
                axis.AddRange(GetRebarNumbersOfPosition(RelativeWorkRebarPosition.Top));
                if (existing.All(n => n.RelativePosition != RelativeWorkRebarPosition.TopRight))
                    axis.AddRange(GetRebarNumbersOfPosition(RelativeWorkRebarPosition.TopRight));
            }
            else if (Definition.ShapeOrientation == TransverseShapeOrientation.Vertical)
            {
                if (existing.All(n => n.RelativePosition != RelativeWorkRebarPosition.BottomLeft))
                    axis.AddRange(GetRebarNumbersOfPosition(RelativeWorkRebarPosition.BottomLeft));
                axis.AddRange(GetRebarNumbersOfPosition(RelativeWorkRebarPosition.Left));
                if (existing.All(n => n.RelativePosition != RelativeWorkRebarPosition.TopLeft))
                    axis.AddRange(GetRebarNumbersOfPosition(RelativeWorkRebarPosition.TopLeft));
            }
            return axis;
        }

        private void AddFourCoveredRods(WorkRebarNumber low, WorkRebarNumber high)
        {
            CoveredRodsNumbers.Add(low);
            CoveredRodsNumbers.Add(GetPairCoveredRebarNumber(low, FourPairsBottomToTop));
            CoveredRodsNumbers.Add(high);
            CoveredRodsNumbers.Add(GetPairCoveredRebarNumber(high, FourPairsBottomToTop));
        }

        private static int IndexOnAxis(IList<WorkRebarNumber> axis, WorkRebarNumber number)
        {
            // Linear search by IsEqualTo; -1 signals that the rod is not on the axis, which both
            // four-rod init methods check.
            for (int i = 0; i < axis.Count; i++)
            {
                if (axis[i].IsEqualTo(number))
                    return i;
            }
            return -1;
        }

        private HashSet<string> GetUsedFourAnchorPairKeys()
        {
            var keys = new HashSet<string>();
            // Each key comes from indexes 0 and 2, the two anchors. This shape is skipped by
            // reference so its own pair never blocks it, and shapes of another orientation or
            // coverage or with fewer than four rods are ignored.
            foreach (var shape in Shapes)
            {
                if (ReferenceEquals(shape, this))
                    continue;
                if (shape.Definition.ShapeOrientation != Definition.ShapeOrientation
                    || shape.Definition.Coverage != Definition.Coverage
                    || shape.CoveredRodsNumbers.Count < 4)
                    continue;
                keys.Add(MakeAnchorPairKey(shape.CoveredRodsNumbers[0], shape.CoveredRodsNumbers[2]));
            }
            return keys;
        }

        private static string MakeAnchorPairKey(WorkRebarNumber a, WorkRebarNumber b)
        {
            // Ordinal order of the DisplayNumbers makes the key independent of argument order:
            // rods "7" and "12" give "12|7" either way, since '1' sorts before '7'.
            return string.CompareOrdinal(a.DisplayNumber, b.DisplayNumber) <= 0
                ? a.DisplayNumber + "|" + b.DisplayNumber
                : b.DisplayNumber + "|" + a.DisplayNumber;
        }

        private IList<WorkRebarNumber> GetRebarNumbersOfPosition(RelativeWorkRebarPosition relativeWorkRebarPosition)
        {
            // The result keeps the order of RebarsData, which the axis and the middle-rod choices
            // depend on.
            return RebarsData
                .Where(r => r.RelativeWorkRebarPosition == relativeWorkRebarPosition)
                .Select(r => r.Number).ToList();
        }

        /// <summary>
        /// Номера стержней для того чтобы начать эскиз хомута с загиба или прямолинейной части в заданную позицию
        /// </summary>
        protected IList<WorkRebarNumber> GetRebarNumbersForCircleHooks()
        {
            // Only Circle_Girth gets start rods; any other image returns null.
            if (Definition.ImageName != TransverseShapeImageName.Circle_Girth)
                return null;

            var definitionWorkRebarData = RebarsData;
            // With 3 rods the start pair is Top and BottomRight, with 4 it is Top and Right; First
            // throws if the layout has no rod at such a position.
            if (definitionWorkRebarData.Count == 3)
            {
                return new List<WorkRebarNumber>
                {
                    definitionWorkRebarData.First(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top).Number,
                    definitionWorkRebarData.First(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.BottomRight).Number
                };
            }
            else if (definitionWorkRebarData.Count == 4)
            {
                return new List<WorkRebarNumber>
                {
                    definitionWorkRebarData.First(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top).Number,
                    definitionWorkRebarData.First(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Right).Number
                };
            }
            else
            {
                // For larger layouts the TopRight rods are sorted by offset Y, highest first; a
                // single one pairs with the Top rod, otherwise the highest and lowest are used.
                // Example: TopRight rods at Y 300, 200 and 100 give 300 and 100. With no TopRight
                // rod, First throws.
                var forStaring = definitionWorkRebarData
                   .Where(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.TopRight)
                   .OrderByDescending(r => r.FromColumnCenterOffset.Y)
                   .ToList();
                if (forStaring.Count == 1)
                {
                    return new List<WorkRebarNumber>
                    {
                        definitionWorkRebarData.First(r => r.RelativeWorkRebarPosition == RelativeWorkRebarPosition.Top)
                            .Number,
                        forStaring.First().Number
                    };
                }

                return new List<WorkRebarNumber>
                {
                    forStaring.First().Number, forStaring.Last().Number
                };
            }
        }

        private IEnumerable<WorkRebarNumber> GetRebarNumbersOfPositionExcept(
            RelativeWorkRebarPosition relativeWorkRebarPosition,
            IList<WorkRebarNumber> exceptNumbers)
        {
            // Lazy: RebarsData is filtered when the result is enumerated, and a rod is kept only
            // if no number in exceptNumbers has the same DisplayNumber.
            foreach (var rebarNumber in GetRebarNumbersOfPosition(relativeWorkRebarPosition))
            {
                if (exceptNumbers.All(n => n.DisplayNumber != rebarNumber.DisplayNumber))
                    yield return rebarNumber;
            }
        }

        private WorkRebarNumber GetPairCoveredRebarNumber(WorkRebarNumber coveredRebarNumber)
        {
            // Forwards to the one-argument pair lookup, which maps side positions only.
            return GetPairWorkRebarNumber(coveredRebarNumber);
        }

        private WorkRebarNumber GetPairCoveredRebarNumber(WorkRebarNumber coveredRebarNumber, bool isBottomToTop)
        {
            return GetPairWorkRebarNumber(coveredRebarNumber, isBottomToTop);
        }

        private WorkRebarNumber GetPairWorkRebarNumber(WorkRebarNumber coveredRebarNumber)
        {
            // Only the four side positions are mapped here; a corner rod leaves pos Undefined, and
            // the two-argument overload is the one that maps corners.
            var pos = RelativeWorkRebarPosition.Undefined;
            switch (coveredRebarNumber.RebarData.RelativeWorkRebarPosition)
            {
                case RelativeWorkRebarPosition.Top:
                    pos = RelativeWorkRebarPosition.Bottom;
                    break;
                case RelativeWorkRebarPosition.Bottom:
                    pos = RelativeWorkRebarPosition.Top;
                    break;
                case RelativeWorkRebarPosition.Left:
                    pos = RelativeWorkRebarPosition.Right;
                    break;
                case RelativeWorkRebarPosition.Right:
                    pos = RelativeWorkRebarPosition.Left;
                    break;
            }

            // The opposite rod must share the given rod's IntegerNumber; First throws
            // InvalidOperationException when none exists.
            return RebarsData.First(r =>
                 r.RelativeWorkRebarPosition == pos &&
                 r.Number.IntegerNumber == coveredRebarNumber.IntegerNumber).Number;
        }

        private WorkRebarNumber GetPairWorkRebarNumber(WorkRebarNumber coveredRebarNumber, bool isBottomToTop)
        {
            var pos = RelativeWorkRebarPosition.Undefined;
            switch (coveredRebarNumber.RebarData.RelativeWorkRebarPosition)
            {
                case RelativeWorkRebarPosition.Top:
                    pos = RelativeWorkRebarPosition.Bottom;
                    break;
                case RelativeWorkRebarPosition.Bottom:
                    pos = RelativeWorkRebarPosition.Top;
                    break;
                case RelativeWorkRebarPosition.Left:
                    pos = RelativeWorkRebarPosition.Right;
                    break;
                case RelativeWorkRebarPosition.Right:
                    pos = RelativeWorkRebarPosition.Left;
                    break;
                // For corners isBottomToTop chooses the mirror: true swaps top and bottom (TopLeft
                // to BottomLeft), false swaps left and right (TopLeft to TopRight). Side rods map
                // to the opposite side either way.
                case RelativeWorkRebarPosition.TopLeft:
                    pos = isBottomToTop ? RelativeWorkRebarPosition.BottomLeft : RelativeWorkRebarPosition.TopRight;
                    break;
                case RelativeWorkRebarPosition.TopRight:
                    pos = isBottomToTop ? RelativeWorkRebarPosition.BottomRight : RelativeWorkRebarPosition.TopLeft;
                    break;
                case RelativeWorkRebarPosition.BottomLeft:
                    pos = isBottomToTop ? RelativeWorkRebarPosition.TopLeft : RelativeWorkRebarPosition.BottomRight;
                    break;
                case RelativeWorkRebarPosition.BottomRight:
                    pos = isBottomToTop ? RelativeWorkRebarPosition.TopRight : RelativeWorkRebarPosition.BottomLeft;
                    break;
            }

            return RebarsData.First(r =>
                r.RelativeWorkRebarPosition == pos &&
                r.Number.IntegerNumber == coveredRebarNumber.IntegerNumber).Number;
        }

        private WorkRebarNumber GetCoveredNumber(RelativeWorkRebarPosition relativeWorkRebarPosition)
        {
            // Matches by the number's RelativePosition; First throws if no covered rod is at that
            // position.
            return CoveredRodsNumbers.First(c => c.RelativePosition == relativeWorkRebarPosition);
        }

        private WorkRebarNumber GetCoveredNumber(List<RelativeWorkRebarPosition> relativeWorkRebarPosition)
        {
            // Returns the first covered rod, in collection order, whose position is in the given
            // list.
            return CoveredRodsNumbers.First(c => relativeWorkRebarPosition.Contains(c.RebarData.RelativeWorkRebarPosition));
        }

        private void ReInitAllShapesMoveData()
        {
            // Calls InitMoveData on every shape in Shapes so each shape's move availability
            // reflects the rods now taken by all of them.
            foreach (var transverseShape in Shapes)
            {
                transverseShape.InitMoveData();
            }
        }

        private void ReInitAllShapesStretchData()
        {
            // Same for stretch data; the commands call this before the move rebuild.
            foreach (var transverseShape in Shapes)
            {
                transverseShape.InitStretchData();
            }
        }

        /// <summary>
        /// Должно вернуть данные о наборе арматурных стержней
        /// </summary>
        protected abstract IList<WorkRebarData> RebarsData { get; }

        /// <summary>
        /// Должно вернуть данные о всех созданных в данном проекте хомутах обхвата
        /// </summary>
        protected abstract IList<BaseTransverseShape> Shapes { get; }
    }
}
