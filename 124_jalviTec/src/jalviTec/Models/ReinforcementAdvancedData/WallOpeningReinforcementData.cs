/*
 * Holds the editable settings for reinforcing a wall around an opening: side vertical bars,
 * horizontal bars above and below, tied stirrups for each of those three groups, U-shape bars for
 * the sides, top and bottom, and diagonal bars above and below. The constructor gives every group
 * its own bar type wrapper and RebarParameters, and each backing field starts at a default. Every
 * setter returns early on an unchanged value and otherwise stores it and calls OnPropertyChanged.
 * The vertical, top and bottom Need and row count setters also notify the computed
 * CanCreate…TiedStirrups flags. CalculateAnchoringCommand passes a string tag to
 * CalculateAnchoring, which writes a result from GetAnchoring into one group.
 */
using System;
using System.Windows.Input;
using System.Xml.Serialization;
using jalviTec.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.ReinforcementAdvancedData;
using ModPlusAPI;
using jalviTec.Application;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace jalviTec.Models.ReinforcementAdvancedData
{
    /// <summary>
    /// Данные для расчета усилений вокруг проема
    /// </summary>
    public class WallOpeningReinforcementData : BaseReinforcementData
    {
        /// <inheritdoc />
        public WallOpeningReinforcementData()
        {
            // RelayCommand<string> hands the command parameter to CalculateAnchoring as the tag it
            // switches on, so the strings bound to the buttons must match the case labels exactly;
            // a tag with no matching case does nothing.
            CalculateAnchoringCommand = new RelayCommand<string>(CalculateAnchoring);
            // ----- Vertical rebars -----
            VerticalRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true }
            };
            // A fresh RebarParameters is created for every group, so at construction no two groups
            // share a parameters object and editing one group's parameters does not change
            // another's.
            VerticalParameters = new RebarParameters();

            // ----- Horizontal top rebars -----
            TopHorizontalRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true }
            };
            TopHorizontalParameters = new RebarParameters();

            // ----- Horizontal bottom rebars -----
            BottomHorizontalRebarBarType = new RebarBarTypeWrapper("16 A400", 16)
            {
                StraightShapeAndHook = { HasShape = true }
            };
            BottomHorizontalParameters = new RebarParameters();

            // Хомуты вокруг проема
            TopTiedStirrupsRebarBarType = new RebarBarTypeWrapper("8 A240", 8)
            {
                GirthShapeAndHook = { HasShape = true, HasHook = true }
            };
            TopTiedStirrupsParameters = new RebarParameters();
            // Bottom and vertical stirrup groups repeat the top stirrup setup with separate
            // wrapper instances, so the three stirrup groups start alike but can diverge.
            BottomTiedStirrupsRebarBarType = new RebarBarTypeWrapper("8 A240", 8)
            {
                GirthShapeAndHook = { HasShape = true, HasHook = true }
            };
            BottomTiedStirrupsParameters = new RebarParameters();
            // The vertical stirrup group pairs with the side bars: it can only be offered when
            // CanCreateVerticalTiedStirrups is true.
            VerticalTiedStirrupsRebarBarType = new RebarBarTypeWrapper("8 A240", 8)
            {
                GirthShapeAndHook = { HasShape = true, HasHook = true }
            };
            VerticalTiedStirrupsParameters = new RebarParameters();

            // У-образные вертикальные
            PshapedVerticalRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            PshapedVerticalParameters = new RebarParameters();

            // У-образные горизонатальные сверху
            TopUShapedHorizontalRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            TopUShapedHorizontalParameters = new RebarParameters();

            // У-образные горизонатальные снизу
            BottomUShapedHorizontalRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                UShapedShapeAndHook = { HasShape = true }
            };
            BottomUShapedHorizontalParameters = new RebarParameters();

            // Диагональные сверху
            TopDiagonalRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                StraightShapeAndHook = { HasShape = true }
            };
            TopDiagonalParameters = new RebarParameters();

            // Диагональные снизу
            BottomDiagonalRebarBarType = new RebarBarTypeWrapper("10 A400", 10)
            {
                StraightShapeAndHook = { HasShape = true }
            };
            BottomDiagonalParameters = new RebarParameters();
        }

        /// <inheritdoc />
        public override string Note { get; set; }

        #region Vertical

        /// <summary>
        /// Starts as true, so a new object has the side bars switched on; together with
        /// _verticalRowCount it decides CanCreateVerticalTiedStirrups.
        /// </summary>
        private bool _needVerticalRebars = true;

        /// <summary>
        /// Размещать вертикальные стержни
        /// </summary>
        public bool NeedVerticalRebars
        {
            get => _needVerticalRebars;
            set
            {
                // Returning early on an equal value keeps OnPropertyChanged and the extra
                // CanCreate notification from firing when a binding writes back the value it
                // already holds.
                if (value == _needVerticalRebars)
                    return;
                _needVerticalRebars = value;
                OnPropertyChanged();
                // CanCreateVerticalTiedStirrups has no backing field and reads this flag, so it
                // has to be notified by hand here; without it a bound control would keep the stale
                // availability. Example: with VerticalRowCount at 2, turning this from false to
                // true turns CanCreateVerticalTiedStirrups from false to true.
                OnPropertyChanged(nameof(CanCreateVerticalTiedStirrups));
            }
        }

        private RebarBarTypeWrapper _verticalRebarBarType;

        /// <summary>
        /// Тип стержня вертикальных фоновых стержней
        /// </summary>
        public RebarBarTypeWrapper VerticalRebarBarType
        {
            get => _verticalRebarBarType;
            set
            {
                // Static object.Equals returns true for two nulls or the same reference and
                // otherwise defers to the wrapper's Equals, so assigning an equal wrapper raises
                // no notification.
                if (Equals(value, _verticalRebarBarType))
                    return;
                _verticalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default side anchoring. CalculateAnchoring with tag "Vertical" overwrites it with the
        /// GetAnchoring result cast to int, which truncates toward zero: 612.8 is stored as 612.
        /// </summary>
        private int _verticalAnchoring = 600;

        /// <summary>
        /// Анкеровка вертикальных стержней
        /// </summary>
        public int VerticalAnchoring
        {
            get => _verticalAnchoring;
            set
            {
                // Typed input such as a text box bound to this property reaches the setter
                // directly; no range check is made, so zero or negative values are stored as
                // given.
                if (value == _verticalAnchoring)
                    return;
                _verticalAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One row by default, which keeps CanCreateVerticalTiedStirrups false until the count is
        /// raised above 1.
        /// </summary>
        private int _verticalRowCount = 1;

        /// <summary>
        /// Количество рядов
        /// </summary>
        public int VerticalRowCount
        {
            get => _verticalRowCount;
            set
            {
                if (value == _verticalRowCount)
                    return;
                _verticalRowCount = value;
                OnPropertyChanged();
                // The row count is the second input of CanCreateVerticalTiedStirrups: going from 1
                // to 2 with NeedVerticalRebars true turns it on, going from 2 to 1 turns it off,
                // and 2 to 3 leaves it true but is still notified.
                OnPropertyChanged(nameof(CanCreateVerticalTiedStirrups));
            }
        }

        /// <summary>
        /// Default of two bars in each side row; unlike the row count, this count does not take
        /// part in any CanCreate flag, so its setter notifies only itself.
        /// </summary>
        private int _verticalRodsCountInRow = 2;


        /// <summary>
        /// Количество узлов в ряду
        /// </summary>
        public int VerticalRodsCountInRow
        {
            get => _verticalRodsCountInRow;
            set
            {
                if (_verticalRodsCountInRow == value)
                    return;
                _verticalRodsCountInRow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default distance of the side bars from the opening edge; this value is separate from the
        /// top and bottom offsets, which have their own fields.
        /// </summary>
        private int _verticalRebarsOffset = 50;

        /// <summary>
        /// Отступ вертикальных стержней от грани проема
        /// </summary>
        public int VerticalRebarsOffset
        {
            get => _verticalRebarsOffset;
            set
            {
                if (value == _verticalRebarsOffset)
                    return;
                _verticalRebarsOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default spacing of the side bars within a row; the setter stores any int, including
        /// zero.
        /// </summary>
        private int _verticalStep = 100;

        /// <summary>
        /// Шаг вертикальных стержней
        /// Не используется, если в ряду только один стержень
        /// </summary>
        public int VerticalStep
        {
            get => _verticalStep;
            set
            {
                if (_verticalStep == value)
                    return;
                _verticalStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета вертикальных стержней
        /// </summary>
        public RebarParameters VerticalParameters { get; set; }

        /// <summary>
        /// Starts as true, so the position correction is requested for a new object unless switched
        /// off.
        /// </summary>
        private bool _correctIfHitByBackgroundVerticalRebars = true;

        /// <summary>
        /// Корректировать положение вертикальных стержней, попадающих на вертикальные фоновые стержни
        /// </summary>
        public bool CorrectIfHitByBackgroundVerticalRebars
        {
            get => _correctIfHitByBackgroundVerticalRebars;
            set
            {
                if (value == _correctIfHitByBackgroundVerticalRebars)
                    return;
                _correctIfHitByBackgroundVerticalRebars = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ------------------------------ Top horizontal -------------------------
        /// <summary>
        /// Starts as true; together with _topHorizontalRowCount it decides
        /// CanCreateTopTiedStirrups.
        /// </summary>
        private bool _needTopHorizontalRebars = true;

        /// <summary>
        /// Размещать горизонтальные стержни для верхней грани проема
        /// </summary>
        public bool NeedTopHorizontalRebars
        {
            get => _needTopHorizontalRebars;
            set
            {
                if (value == _needTopHorizontalRebars)
                    return;
                _needTopHorizontalRebars = value;
                OnPropertyChanged();
                // Notifies the computed top stirrup flag because it reads this field; with
                // TopHorizontalRowCount at 1 the flag stays false whichever value is set here.
                OnPropertyChanged(nameof(CanCreateTopTiedStirrups));
            }
        }

        private RebarBarTypeWrapper _topHorizontalRebarBarType;

        /// <summary>
        /// Тип стержня для горизонтальных стержней вокруг верхней грани проема
        /// </summary>
        public RebarBarTypeWrapper TopHorizontalRebarBarType
        {
            get => _topHorizontalRebarBarType;
            set
            {
                // Same comparison rule as the vertical bar type: an equal or identical wrapper is
                // ignored.
                if (Equals(value, _topHorizontalRebarBarType))
                    return;
                _topHorizontalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default anchoring above the opening; CalculateAnchoring with tag "TopHorizontal"
        /// replaces it with the truncated GetAnchoring result.
        /// </summary>
        private int _topHorizontalAnchoring = 600;

        /// <summary>
        /// Анкеровка горизонтальных стержней над проемом
        /// </summary>
        public int TopHorizontalAnchoring
        {
            get => _topHorizontalAnchoring;
            set
            {
                if (value == _topHorizontalAnchoring)
                    return;
                _topHorizontalAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One row by default, so top stirrups are not offered until a second row is added.
        /// </summary>
        private int _topHorizontalRowCount = 1;

        /// <summary>
        /// Количество рядов
        /// </summary>
        public int TopHorizontalRowCount
        {
            get => _topHorizontalRowCount;
            set
            {
                if (value == _topHorizontalRowCount)
                    return;
                _topHorizontalRowCount = value;
                OnPropertyChanged();
                // Example: NeedTopHorizontalRebars true and the count going from 1 to 2 makes
                // CanCreateTopTiedStirrups true; back to 1 makes it false again.
                OnPropertyChanged(nameof(CanCreateTopTiedStirrups));
            }
        }

        /// <summary>
        /// Default two bars per top row; changing it does not affect CanCreateTopTiedStirrups.
        /// </summary>
        private int _topHorizontalRodsCountInRow = 2;


        /// <summary>
        /// Количество узлов в ряду
        /// </summary>
        public int TopHorizontalRodsCountInRow
        {
            get => _topHorizontalRodsCountInRow;
            set
            {
                if (_topHorizontalRodsCountInRow == value)
                    return;
                _topHorizontalRodsCountInRow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Offset of the top bars from the opening edge, kept apart from the bottom offset so the
        /// two faces can differ.
        /// </summary>
        private int _topHorizontalRebarsOffset = 50;

        /// <summary>
        /// Отступ горизонтальных стержней вверху от грани проема
        /// </summary>
        public int TopHorizontalRebarsOffset
        {
            get => _topHorizontalRebarsOffset;
            set
            {
                if (value == _topHorizontalRebarsOffset)
                    return;
                _topHorizontalRebarsOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default spacing for the top horizontal bars; the setter accepts any int.
        /// </summary>
        private int _topHorizontalStep = 100;

        /// <summary>
        /// Шаг горизонтальных стержней
        /// </summary>
        public int TopHorizontalStep
        {
            get => _topHorizontalStep;
            set
            {
                if (_topHorizontalStep == value)
                    return;
                _topHorizontalStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета горизонтальных стержней
        /// </summary>
        public RebarParameters TopHorizontalParameters { get; set; }

        #endregion

        #region ========================== Bottom horizontal =================
        /// <summary>
        /// Starts as true; together with _bottomHorizontalRowCount it decides
        /// CanCreateBottomTiedStirrups.
        /// </summary>
        private bool _needBottomHorizontalRebars = true;

        /// <summary>
        /// Размещать горизонтальные стержни для нижней грани проема
        /// </summary>
        public bool NeedBottomHorizontalRebars
        {
            get => _needBottomHorizontalRebars;
            set
            {
                if (value == _needBottomHorizontalRebars)
                    return;
                _needBottomHorizontalRebars = value;
                OnPropertyChanged();
                // Keeps the computed bottom stirrup flag in step with this field for anything
                // bound to it.
                OnPropertyChanged(nameof(CanCreateBottomTiedStirrups));
            }
        }

        private RebarBarTypeWrapper _bottomHorizontalRebarBarType;

        /// <summary>
        /// Тип стержня для горизонтальных стержней вокруг нижней грани проема
        /// </summary>
        public RebarBarTypeWrapper BottomHorizontalRebarBarType
        {
            get => _bottomHorizontalRebarBarType;
            set
            {
                // An equal or identical wrapper is ignored, as in the other bar type setters.
                if (Equals(value, _bottomHorizontalRebarBarType))
                    return;
                _bottomHorizontalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default anchoring below the opening; tag "BottomHorizontal" in CalculateAnchoring
        /// overwrites it.
        /// </summary>
        private int _bottomHorizontalAnchoring = 600;

        /// <summary>
        /// Анкеровка горизонтальных стержней под проемом
        /// </summary>
        public int BottomHorizontalAnchoring
        {
            get => _bottomHorizontalAnchoring;
            set
            {
                if (value == _bottomHorizontalAnchoring)
                    return;
                _bottomHorizontalAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// One row by default, which keeps CanCreateBottomTiedStirrups false.
        /// </summary>
        private int _bottomHorizontalRowCount = 1;

        /// <summary>
        /// Количество рядов
        /// </summary>
        public int BottomHorizontalRowCount
        {
            get => _bottomHorizontalRowCount;
            set
            {
                if (value == _bottomHorizontalRowCount)
                    return;
                _bottomHorizontalRowCount = value;
                OnPropertyChanged();
                // Example: with NeedBottomHorizontalRebars true, a count of 3 gives
                // CanCreateBottomTiedStirrups true and a count of 1 gives false.
                OnPropertyChanged(nameof(CanCreateBottomTiedStirrups));
            }
        }

        /// <summary>
        /// Default two bars per bottom row; not an input of any computed flag.
        /// </summary>
        private int _bottomHorizontalRodsCountInRow = 2;


        /// <summary>
        /// Количество узлов в ряду
        /// </summary>
        public int BottomHorizontalRodsCountInRow
        {
            get => _bottomHorizontalRodsCountInRow;
            set
            {
                if (_bottomHorizontalRodsCountInRow == value)
                    return;
                _bottomHorizontalRodsCountInRow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Offset of the bottom bars from the opening edge, stored independently of the top offset.
        /// </summary>
        private int _bottomHorizontalRebarsOffset = 50;

        /// <summary>
        /// Отступ горизонтальных стержней внизу от грани проема
        /// </summary>
        public int BottomHorizontalRebarsOffset
        {
            get => _bottomHorizontalRebarsOffset;
            set
            {
                if (value == _bottomHorizontalRebarsOffset)
                    return;
                _bottomHorizontalRebarsOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default spacing for the bottom horizontal bars; the setter stores any int.
        /// </summary>
        private int _bottomHorizontalStep = 100;

        /// <summary>
        /// Шаг горизонтальных стержней.
        /// Не используется, если в ряду только один стержень
        /// </summary>
        public int BottomHorizontalStep
        {
            get => _bottomHorizontalStep;
            set
            {
                if (_bottomHorizontalStep == value)
                    return;
                _bottomHorizontalStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета горизонтальных стержней
        /// </summary>
        public RebarParameters BottomHorizontalParameters { get; set; }

        #endregion

        #region ------------ Top tied stirrups
        /// <summary>
        /// Возможно создание вязанных хомутов
        /// </summary>
        [XmlIgnore]
        public bool CanCreateTopTiedStirrups => NeedTopHorizontalRebars && TopHorizontalRowCount > 1;

        /// <summary>
        /// CanCreateTopTiedStirrups above is computed on each read from NeedTopHorizontalRebars and
        /// TopHorizontalRowCount, and XmlIgnore keeps XmlSerializer from writing it, so after
        /// loading it follows from those two stored values. This flag, in contrast, is stored as
        /// chosen and its setter does not look at CanCreateTopTiedStirrups, so both have to be read
        /// together to know whether top stirrups are both wanted and possible. It starts false
        /// because the field has no initializer.
        /// </summary>
        private bool _needTopTiedStirrups;
        /// <summary>
        /// Необходимо создавать хомуты с двух сторон проема для верхней грани
        /// </summary>
        public bool NeedTopTiedStirrups {
            get => _needTopTiedStirrups;
            set
            {
                if (_needTopTiedStirrups == value)
                    return;
                _needTopTiedStirrups = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Top stirrup bar type; there is no anchoring tag for stirrups in CalculateAnchoring, so
        /// this wrapper is only read through the property.
        /// </summary>
        private RebarBarTypeWrapper _topTiedStirrupsRebarBarType;

        /// <summary>
        /// Тип стержня напрягаемых хомутов
        /// </summary>
        public RebarBarTypeWrapper TopTiedStirrupsRebarBarType
        {
            get => _topTiedStirrupsRebarBarType;
            set
            {
                if (Equals(value, _topTiedStirrupsRebarBarType))
                    return;
                _topTiedStirrupsRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета хомутов
        /// </summary>
        public RebarParameters TopTiedStirrupsParameters { get; set; }

        /// <summary>
        /// Default spacing of the top stirrups; the setter accepts any int.
        /// </summary>
        private int _topTiedStirrupsStep = 200;

        /// <summary>
        /// Шаг хомутов с двух сторон проема
        /// </summary>
        public int TopTiedStirrupsStep
        {
            get => _topTiedStirrupsStep;
            set
            {
                if (_topTiedStirrupsStep == value)
                    return;
                _topTiedStirrupsStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each stirrup group keeps its own layout field; all three start at ByOpeningSide.
        /// </summary>
        private OpeningTiedStirrupLayout _topTiedStirrupsLayout = OpeningTiedStirrupLayout.ByOpeningSide;

        /// <summary>
        /// Раскладка хомутов у проема
        /// </summary>
        public OpeningTiedStirrupLayout TopTiedStirrupsLayout
        {
            get => _topTiedStirrupsLayout;
            set
            {
                if (_topTiedStirrupsLayout == value)
                    return;
                _topTiedStirrupsLayout = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts false as a bool field without an initializer, so the stirrup count for the top
        /// group starts from TopTiedStirrupsStep rather than the background row step.
        /// </summary>
        private bool _topTiedStirrupsUseStepOfBackgroundReinforcement;

        /// <summary>
        /// Использовать шаг рядов фоновой арматуры для расчета количества хомутов
        /// </summary>
        public bool TopTiedStirrupsUseStepOfBackgroundReinforcement
        {
            get => _topTiedStirrupsUseStepOfBackgroundReinforcement;
            set
            {
                if (_topTiedStirrupsUseStepOfBackgroundReinforcement == value)
                    return;
                _topTiedStirrupsUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ------------ Bottom tied stirrups
        /// <summary>
        /// Возможно создание вязанных хомутов
        /// </summary>
        [XmlIgnore]
        public bool CanCreateBottomTiedStirrups => NeedBottomHorizontalRebars && BottomHorizontalRowCount > 1;

        /// <summary>
        /// Bottom counterpart of NeedTopTiedStirrups: stored as chosen, independent of
        /// CanCreateBottomTiedStirrups, false by default.
        /// </summary>
        private bool _needBottomTiedStirrups;
        /// <summary>
        /// Необходимо создавать хомуты с двух сторон проема для нижней грани
        /// </summary>
        public bool NeedBottomTiedStirrups
        {
            get => _needBottomTiedStirrups;
            set
            {
                if (_needBottomTiedStirrups == value)
                    return;
                _needBottomTiedStirrups = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Separate wrapper from the top stirrups, created in the constructor with the same bar
        /// type and hook settings.
        /// </summary>
        private RebarBarTypeWrapper _bottomTiedStirrupsRebarBarType;

        /// <summary>
        /// Тип стержня напрягаемых хомутов
        /// </summary>
        public RebarBarTypeWrapper BottomTiedStirrupsRebarBarType
        {
            get => _bottomTiedStirrupsRebarBarType;
            set
            {
                if (Equals(value, _bottomTiedStirrupsRebarBarType))
                    return;
                _bottomTiedStirrupsRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета хомутов
        /// </summary>
        public RebarParameters BottomTiedStirrupsParameters { get; set; }

        /// <summary>
        /// Default spacing of the bottom stirrups, kept separate from the top spacing.
        /// </summary>
        private int _bottomTiedStirrupsStep = 200;

        /// <summary>
        /// Шаг хомутов с двух сторон проема
        /// </summary>
        public int BottomTiedStirrupsStep
        {
            get => _bottomTiedStirrupsStep;
            set
            {
                if (_bottomTiedStirrupsStep == value)
                    return;
                _bottomTiedStirrupsStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at ByOpeningSide like the other two stirrup layouts.
        /// </summary>
        private OpeningTiedStirrupLayout _bottomTiedStirrupsLayout = OpeningTiedStirrupLayout.ByOpeningSide;

        /// <summary>
        /// Раскладка хомутов у проема
        /// </summary>
        public OpeningTiedStirrupLayout BottomTiedStirrupsLayout
        {
            get => _bottomTiedStirrupsLayout;
            set
            {
                if (_bottomTiedStirrupsLayout == value)
                    return;
                _bottomTiedStirrupsLayout = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False by default; when true the bottom stirrup count is meant to follow the background
        /// row step instead of BottomTiedStirrupsStep.
        /// </summary>
        private bool _bottomTiedStirrupsUseStepOfBackgroundReinforcement;

        /// <summary>
        /// Использовать шаг рядов фоновой арматуры для расчета количества хомутов
        /// </summary>
        public bool BottomTiedStirrupsUseStepOfBackgroundReinforcement
        {
            get => _bottomTiedStirrupsUseStepOfBackgroundReinforcement;
            set
            {
                if (_bottomTiedStirrupsUseStepOfBackgroundReinforcement == value)
                    return;
                _bottomTiedStirrupsUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ------------ Vertical tied stirrups
        /// <summary>
        /// Возможно создание вязанных хомутов
        /// </summary>
        [XmlIgnore]
        public bool CanCreateVerticalTiedStirrups => NeedVerticalRebars && VerticalRowCount > 1;

        /// <summary>
        /// Side counterpart of the stirrup choice: stored independently of
        /// CanCreateVerticalTiedStirrups, which needs NeedVerticalRebars true and VerticalRowCount
        /// of at least 2.
        /// </summary>
        private bool _needVerticalTiedStirrups;
        /// <summary>
        /// Необходимо создавать хомуты с двух сторон проема для боковых граней
        /// </summary>
        public bool NeedVerticalTiedStirrups
        {
            get => _needVerticalTiedStirrups;
            set
            {
                if (_needVerticalTiedStirrups == value)
                    return;
                _needVerticalTiedStirrups = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Separate wrapper for the side stirrups, created in the constructor with hook and shape
        /// enabled.
        /// </summary>
        private RebarBarTypeWrapper _verticalTiedStirrupsRebarBarType;

        /// <summary>
        /// Тип стержня напрягаемых хомутов
        /// </summary>
        public RebarBarTypeWrapper VerticalTiedStirrupsRebarBarType
        {
            get => _verticalTiedStirrupsRebarBarType;
            set
            {
                if (Equals(value, _verticalTiedStirrupsRebarBarType))
                    return;
                _verticalTiedStirrupsRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета хомутов
        /// </summary>
        public RebarParameters VerticalTiedStirrupsParameters { get; set; }

        /// <summary>
        /// Default spacing of the side stirrups; the setter accepts any int.
        /// </summary>
        private int _verticalTiedStirrupsStep = 200;

        /// <summary>
        /// Шаг хомутов с двух сторон проема
        /// </summary>
        public int VerticalTiedStirrupsStep
        {
            get => _verticalTiedStirrupsStep;
            set
            {
                if (_verticalTiedStirrupsStep == value)
                    return;
                _verticalTiedStirrupsStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at ByOpeningSide, like the top and bottom stirrup layouts.
        /// </summary>
        private OpeningTiedStirrupLayout _verticalTiedStirrupsLayout = OpeningTiedStirrupLayout.ByOpeningSide;

        /// <summary>
        /// Раскладка хомутов у проема
        /// </summary>
        public OpeningTiedStirrupLayout VerticalTiedStirrupsLayout
        {
            get => _verticalTiedStirrupsLayout;
            set
            {
                if (_verticalTiedStirrupsLayout == value)
                    return;
                _verticalTiedStirrupsLayout = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False by default, as for the other background-step flags.
        /// </summary>
        private bool _verticalTiedStirrupsUseStepOfBackgroundReinforcement;

        /// <summary>
        /// Использовать шаг рядов фоновой арматуры для расчета количества хомутов
        /// </summary>
        public bool VerticalTiedStirrupsUseStepOfBackgroundReinforcement
        {
            get => _verticalTiedStirrupsUseStepOfBackgroundReinforcement;
            set
            {
                if (_verticalTiedStirrupsUseStepOfBackgroundReinforcement == value)
                    return;
                _verticalTiedStirrupsUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ========================== P-образные вертикальные ===================

        /// <summary>
        /// Starts as true, so the side U-shape bars are switched on for a new object; no computed
        /// flag depends on this field.
        /// </summary>
        private bool _needPshapedVerticalRebars = true;

        /// <summary>
        /// Нужно создавать P-образные вертикальные 
        /// </summary>
        public bool NeedPshapedVerticalRebars
        {
            get => _needPshapedVerticalRebars;
            set
            {
                if (value == _needPshapedVerticalRebars)
                    return;
                _needPshapedVerticalRebars = value;
                OnPropertyChanged();
            }
        }

        private RebarBarTypeWrapper _pshapedVerticalRebarBarType;

        /// <summary>
        /// Тип стержня вертикальных P-образных
        /// </summary>
        public RebarBarTypeWrapper PshapedVerticalRebarBarType
        {
            get => _pshapedVerticalRebarBarType;
            set
            {
                // An equal or identical wrapper is ignored, so replacing it with the same object
                // raises no notification.
                if (Equals(value, _pshapedVerticalRebarBarType))
                    return;
                _pshapedVerticalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета вертикальных P-образных стержней
        /// </summary>
        public RebarParameters PshapedVerticalParameters { get; set; }

        /// <summary>
        /// Default spacing along the opening side; the setter stores any int.
        /// </summary>
        private int _pshapedVerticalRebarStep = 200;

        /// <summary>
        /// Шаг P-шпилек
        /// </summary>
        public int PshapedVerticalRebarStep
        {
            get => _pshapedVerticalRebarStep;
            set
            {
                if (value == _pshapedVerticalRebarStep)
                    return;
                _pshapedVerticalRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default end length for the side U-shape bars; CalculateAnchoring with tag
        /// "PshapedVertical" overwrites it with the truncated GetAnchoring result, for example
        /// 398.6 becomes 398.
        /// </summary>
        private int _pshapedVerticalRebarAnchoring = 400;

        /// <summary>
        /// Анкеровка для вертикальных вертикальных P-образных (длина концового участка)
        /// </summary>
        public int PshapedVerticalRebarAnchoring
        {
            get => _pshapedVerticalRebarAnchoring;
            set
            {
                if (value == _pshapedVerticalRebarAnchoring)
                    return;
                _pshapedVerticalRebarAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default cover from the opening edge for the side U-shape bars; the top and bottom groups
        /// keep their own cover fields with the same default.
        /// </summary>
        private int _pshapedVerticalFromOpeningCover = 20;

        /// <summary>
        /// Защитный слой для вертикальных вертикальных P-образных от грани проема
        /// </summary>
        public int PshapedVerticalFromOpeningCover
        {
            get => _pshapedVerticalFromOpeningCover;
            set
            {
                if (value == _pshapedVerticalFromOpeningCover)
                    return;
                _pshapedVerticalFromOpeningCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False by default; this field belongs to the side U-shape group even though its name says
        /// UShapedVertical rather than PshapedVertical.
        /// </summary>
        private bool _uShapedVerticalUseStepOfBackgroundReinforcement;

        /// <summary>
        /// Использовать шаг рядов фоновой арматуры для расчета количества хомутов
        /// </summary>
        public bool UShapedVerticalUseStepOfBackgroundReinforcement
        {
            get => _uShapedVerticalUseStepOfBackgroundReinforcement;
            set
            {
                if (_uShapedVerticalUseStepOfBackgroundReinforcement == value)
                    return;
                _uShapedVerticalUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ========================== У-образные горизонтальные сверху ========

        /// <summary>
        /// Starts as true; switching it does not notify any other property.
        /// </summary>
        private bool _needTopUShapedHorizontalRebars = true;

        /// <summary>
        /// Нужно создавать горизонатльные У-образные горизонтальные сверху 
        /// </summary>
        public bool NeedTopUShapedHorizontalRebars
        {
            get => _needTopUShapedHorizontalRebars;
            set
            {
                if (value == _needTopUShapedHorizontalRebars)
                    return;
                _needTopUShapedHorizontalRebars = value;
                OnPropertyChanged();
            }
        }

        private RebarBarTypeWrapper _topUShapedHorizontalRebarBarType;

        /// <summary>
        /// Тип стержня горизонатльных У-образных горизонатльных сверху
        /// </summary>
        public RebarBarTypeWrapper TopUShapedHorizontalRebarBarType
        {
            get => _topUShapedHorizontalRebarBarType;
            set
            {
                // Same wrapper comparison as elsewhere: static object.Equals, so null to null is a
                // no-op.
                if (Equals(value, _topUShapedHorizontalRebarBarType))
                    return;
                _topUShapedHorizontalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета горизонатльных У-образных горизонатльных стержней
        /// сверху
        /// </summary>
        public RebarParameters TopUShapedHorizontalParameters { get; set; }

        /// <summary>
        /// Default end length of the top U-shape bars; tag "TopUShapedHorizontal" in
        /// CalculateAnchoring replaces it.
        /// </summary>
        private int _topUShapedHorizontalRebarAnchoring = 200;

        /// <summary>
        /// Анкеровка горизонатльных У-образных горизонатльных сверху
        /// (длина концового участка)
        /// </summary>
        public int TopUShapedHorizontalRebarAnchoring
        {
            get => _topUShapedHorizontalRebarAnchoring;
            set
            {
                if (value == _topUShapedHorizontalRebarAnchoring)
                    return;
                _topUShapedHorizontalRebarAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default spacing of the top U-shape bars; per the summary two bars sit at each step, so
        /// the setter stores the step itself, not a bar count.
        /// </summary>
        private int _topUShapedHorizontalRebarStep = 400;

        /// <summary>
        /// Шаг горизонатльных У-образных горизонатльных сверху
        /// 2 стержня под каждым шагом
        /// </summary>
        public int TopUShapedHorizontalRebarStep
        {
            get => _topUShapedHorizontalRebarStep;
            set
            {
                if (value == _topUShapedHorizontalRebarStep)
                    return;
                _topUShapedHorizontalRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default cover from the opening edge for the top U-shape bars.
        /// </summary>
        private int _topUShapedHorizontalFromOpeningCover = 20;

        /// <summary>
        /// Защитный слой для вертикальных У-образных горизонатльных сверху
        /// от грани проема
        /// </summary>
        public int TopUShapedHorizontalFromOpeningCover
        {
            get => _topUShapedHorizontalFromOpeningCover;
            set
            {
                if (value == _topUShapedHorizontalFromOpeningCover)
                    return;
                _topUShapedHorizontalFromOpeningCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False by default, so the top U-shape count starts from TopUShapedHorizontalRebarStep.
        /// </summary>
        private bool _topUShapedUseStepOfBackgroundReinforcement;

        /// <summary>
        /// Использовать шаг рядов фоновой арматуры для расчета количества хомутов
        /// </summary>
        public bool TopUShapedUseStepOfBackgroundReinforcement
        {
            get => _topUShapedUseStepOfBackgroundReinforcement;
            set
            {
                if (_topUShapedUseStepOfBackgroundReinforcement == value)
                    return;
                _topUShapedUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ========================== У-образные горизонатльные снизу ========

        /// <summary>
        /// Starts as true, like the top U-shape flag.
        /// </summary>
        private bool _needBottomUShapedHorizontalRebars = true;

        /// <summary>
        /// Нужно создавать горизонтальные У-образные снизу 
        /// </summary>
        public bool NeedBottomUShapedHorizontalRebars
        {
            get => _needBottomUShapedHorizontalRebars;
            set
            {
                if (value == _needBottomUShapedHorizontalRebars)
                    return;
                _needBottomUShapedHorizontalRebars = value;
                OnPropertyChanged();
            }
        }

        private RebarBarTypeWrapper _bottomUShapedHorizontalRebarBarType;

        /// <summary>
        /// Тип стержня горизонтальных У-образных снизу
        /// </summary>
        public RebarBarTypeWrapper BottomUShapedHorizontalRebarBarType
        {
            get => _bottomUShapedHorizontalRebarBarType;
            set
            {
                // An equal or identical wrapper is ignored.
                if (Equals(value, _bottomUShapedHorizontalRebarBarType))
                    return;
                _bottomUShapedHorizontalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета горизонтальных У-образных стержней
        /// снизу
        /// </summary>
        public RebarParameters BottomUShapedHorizontalParameters { get; set; }

        /// <summary>
        /// Default end length of the bottom U-shape bars; tag "BottomUShapedHorizontal" in
        /// CalculateAnchoring replaces it.
        /// </summary>
        private int _bottomUShapedHorizontalRebarAnchoring = 200;

        /// <summary>
        /// Анкеровка горизонтальных У-образных снизу
        /// (длина концового участка)
        /// </summary>
        public int BottomUShapedHorizontalRebarAnchoring
        {
            get => _bottomUShapedHorizontalRebarAnchoring;
            set
            {
                if (value == _bottomUShapedHorizontalRebarAnchoring)
                    return;
                _bottomUShapedHorizontalRebarAnchoring = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default spacing of the bottom U-shape bars, independent of the top group.
        /// </summary>
        private int _bottomUShapedHorizontalRebarStep = 400;

        /// <summary>
        /// Шаг горизонтальных У-образных снизу
        /// 2 стержня под каждым шагом
        /// </summary>
        public int BottomUShapedHorizontalRebarStep
        {
            get => _bottomUShapedHorizontalRebarStep;
            set
            {
                if (value == _bottomUShapedHorizontalRebarStep)
                    return;
                _bottomUShapedHorizontalRebarStep = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default cover from the opening edge for the bottom U-shape bars.
        /// </summary>
        private int _bottomUShapedHorizontalFromOpeningCover = 20;

        /// <summary>
        /// Защитный слой для вертикальных У-образных горизонтальных снизу
        /// от грани проема
        /// </summary>
        public int BottomUShapedHorizontalFromOpeningCover
        {
            get => _bottomUShapedHorizontalFromOpeningCover;
            set
            {
                if (value == _bottomUShapedHorizontalFromOpeningCover)
                    return;
                _bottomUShapedHorizontalFromOpeningCover = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False by default, as for every other background-step flag in this class.
        /// </summary>
        private bool _bottomUShapedUseStepOfBackgroundReinforcement;

        /// <summary>
        /// Использовать шаг рядов фоновой арматуры для расчета количества хомутов
        /// </summary>
        public bool BottomUShapedUseStepOfBackgroundReinforcement
        {
            get => _bottomUShapedUseStepOfBackgroundReinforcement;
            set
            {
                if (_bottomUShapedUseStepOfBackgroundReinforcement == value)
                    return;
                _bottomUShapedUseStepOfBackgroundReinforcement = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ========================== Диагональные сверху ==============

        /// <summary>
        /// Unlike the other Need flags, the diagonal bars start switched off, because the field has
        /// no initializer and a bool defaults to false.
        /// </summary>
        private bool _needTopDiagonalRebars;

        /// <summary>
        /// Нужно создавать диагональные вертикальные 
        /// </summary>
        public bool NeedTopDiagonalRebars
        {
            get => _needTopDiagonalRebars;
            set
            {
                // Static Equals boxes both bools and compares them by value, so this acts like ==
                // on the two flags.
                if (Equals(value, _needTopDiagonalRebars))
                    return;
                _needTopDiagonalRebars = value;
                OnPropertyChanged();
            }
        }

        private RebarBarTypeWrapper _topDiagonalRebarBarType;

        /// <summary>
        /// Тип стержня вертикальных диагональных
        /// </summary>
        public RebarBarTypeWrapper TopDiagonalRebarBarType
        {
            get => _topDiagonalRebarBarType;
            set
            {
                if (Equals(value, _topDiagonalRebarBarType))
                    return;
                _topDiagonalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета вертикальных диагональных стержней
        /// </summary>
        public RebarParameters TopDiagonalParameters { get; set; }

        /// <summary>
        /// Default offset of the top diagonals; Equals in the setter compares the boxed ints by
        /// value.
        /// </summary>
        private int _topDiagonalRebarOffset = 50;

        /// <summary>
        /// Отступ диагональных вертикальных
        /// </summary>
        public int TopDiagonalRebarOffset
        {
            get => _topDiagonalRebarOffset;
            set
            {
                if (Equals(value, _topDiagonalRebarOffset))
                    return;
                _topDiagonalRebarOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CalculateAnchoring with tag "TopDiagonal" stores twice the truncated anchoring here,
        /// e.g. 412.6 becomes 412 and then 824, since the int cast happens before the doubling.
        /// </summary>
        private int _topDiagonalLength = 800;

        /// <summary>
        /// Длина диагональных вертикальных
        /// Каждая половина между верхним левым углом и центром или аналогично справа и снизу
        /// </summary>
        public int TopDiagonalLength
        {
            get => _topDiagonalLength;
            set
            {
                if (Equals(value, _topDiagonalLength))
                    return;
                _topDiagonalLength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Two layers by default; unlike the horizontal row counts, this one feeds no computed
        /// flag.
        /// </summary>
        private int _topDiagonalRowCount = 2;

        /// <summary>
        /// Количество слоев диагональных вертикальных
        /// </summary>
        public int TopDiagonalRowCount
        {
            get => _topDiagonalRowCount;
            set
            {
                if (Equals(value, _topDiagonalRowCount))
                    return;
                _topDiagonalRowCount = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Default spacing between diagonal bars; the setter uses == instead of Equals, with the
        /// same result for ints.
        /// </summary>
        private int _topDiagonalStep = 100;

        /// <summary>
        /// Шаг диагональных стержней
        /// </summary>
        public int TopDiagonalStep
        {
            get => _topDiagonalStep;
            set
            {
                if (_topDiagonalStep == value)
                    return;
                _topDiagonalStep = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region ========================== Диагональные снизу ==============

        /// <summary>
        /// Off by default, like the top diagonals, since the bool field has no initializer.
        /// </summary>
        private bool _needBottomDiagonalRebars;

        /// <summary>
        /// Нужно создавать диагональные вертикальные снизу
        /// </summary>
        public bool NeedBottomDiagonalRebars
        {
            get => _needBottomDiagonalRebars;
            set
            {
                if (Equals(value, _needBottomDiagonalRebars))
                    return;
                _needBottomDiagonalRebars = value;
                OnPropertyChanged();
            }
        }

        private RebarBarTypeWrapper _bottomDiagonalRebarBarType;

        /// <summary>
        /// Тип стержня вертикальных диагональных снизу
        /// </summary>
        public RebarBarTypeWrapper BottomDiagonalRebarBarType
        {
            get => _bottomDiagonalRebarBarType;
            set
            {
                if (Equals(value, _bottomDiagonalRebarBarType))
                    return;
                _bottomDiagonalRebarBarType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры расчета вертикальных диагональных снизу стержней
        /// </summary>
        public RebarParameters BottomDiagonalParameters { get; set; }

        /// <summary>
        /// Default offset of the bottom diagonals, independent of the top offset.
        /// </summary>
        private int _bottomDiagonalRebarOffset = 50;

        /// <summary>
        /// Отступ диагональных вертикальных снизу
        /// </summary>
        public int BottomDiagonalRebarOffset
        {
            get => _bottomDiagonalRebarOffset;
            set
            {
                if (Equals(value, _bottomDiagonalRebarOffset))
                    return;
                _bottomDiagonalRebarOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Written by CalculateAnchoring with tag "BottomDiagonal" as twice the truncated
        /// anchoring; a result of 400.9 gives 800.
        /// </summary>
        private int _bottomDiagonalLength = 800;

        /// <summary>
        /// Длина диагональных вертикальных снизу
        /// Каждая половина между верхним левым углом и центром или аналогично справа и сверху
        /// </summary>
        public int BottomDiagonalLength
        {
            get => _bottomDiagonalLength;
            set
            {
                if (Equals(value, _bottomDiagonalLength))
                    return;
                _bottomDiagonalLength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Two layers by default for the bottom diagonals.
        /// </summary>
        private int _bottomDiagonalRowCount = 2;

        /// <summary>
        /// Количество слоев диагональных вертикальных
        /// </summary>
        public int BottomDiagonalRowCount
        {
            get => _bottomDiagonalRowCount;
            set
            {
                if (Equals(value, _bottomDiagonalRowCount))
                    return;
                _bottomDiagonalRowCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Default spacing of the bottom diagonal bars; any int is stored.
        /// </summary>
        private int _bottomDiagonalStep = 100;

        /// <summary>
        /// Шаг диагональных стержней
        /// </summary>
        public int BottomDiagonalStep
        {
            get => _bottomDiagonalStep;
            set
            {
                if (_bottomDiagonalStep == value)
                    return;
                _bottomDiagonalStep = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Команда для кнопки расчета анкеровки
        /// </summary>
        public ICommand CalculateAnchoringCommand { get; }

        /// <inheritdoc />
        public override string GetSaveName() => Language.GetItem("h10");

        /// <summary>
        /// Handles CalculateAnchoringCommand. The tag picks one of eight groups; GetAnchoring is
        /// asked for a value from that group's bar type; a NaN result leaves the property
        /// unchanged, and any other result is truncated toward zero by the int cast and assigned
        /// through the property, so its change notification fires. The three stirrup groups have no
        /// tag here.
        /// </summary>
        private void CalculateAnchoring(string tag)
        {
            // Any exception from GetAnchoring or from a setter is caught and shown in ModPlusAPI's
            // ExceptionBox instead of propagating out of the command.
            try
            {
                // The string switch compares tags by exact, case-sensitive match; a null or
                // unknown tag matches no case and nothing is changed.
                switch (tag)
                {
                    case "Vertical":
                        // The NaN check is the only guard on the result: an infinite or
                        // out-of-range value would go straight into the int cast.
                        var vAnch = GetAnchoring(VerticalRebarBarType);
                        if (!double.IsNaN(vAnch)) VerticalAnchoring = (int)vAnch;
                        break;
                    case "TopHorizontal":
                        // Top and bottom horizontal tags read their own bar type, so the two faces
                        // can get different anchorings from different wrappers.
                        var hAnch = GetAnchoring(TopHorizontalRebarBarType);
                        if (!double.IsNaN(hAnch)) TopHorizontalAnchoring = (int)hAnch;
                        break;
                    case "BottomHorizontal":
                        var hAnchB = GetAnchoring(BottomHorizontalRebarBarType);
                        if (!double.IsNaN(hAnchB)) BottomHorizontalAnchoring = (int)hAnchB;
                        break;
                    case "PshapedVertical":
                        // The side U-shape end length is filled the same way as the straight-bar
                        // anchorings, without any change to the value.
                        var pAnch = GetAnchoring(PshapedVerticalRebarBarType);
                        if (!double.IsNaN(pAnch)) PshapedVerticalRebarAnchoring = (int)pAnch;
                        break;
                    case "TopUShapedHorizontal":
                        // Each U-shape tag writes only its own end length; the other U-shape
                        // groups keep their values.
                        var usAnch = GetAnchoring(TopUShapedHorizontalRebarBarType);
                        if (!double.IsNaN(usAnch)) TopUShapedHorizontalRebarAnchoring = (int)usAnch;
                        break;
                    case "BottomUShapedHorizontal":
                        var usAnchB = GetAnchoring(BottomUShapedHorizontalRebarBarType);
                        if (!double.IsNaN(usAnchB)) BottomUShapedHorizontalRebarAnchoring = (int)usAnchB;
                        break;
                    // Diagonal groups have no anchoring property, so the value is turned into a
                    // length instead of being stored directly.
                    case "TopDiagonal":
                        var diagTopAnch = GetAnchoring(TopDiagonalRebarBarType);
                        // The cast binds before the multiplication, so 2 * (int)x doubles the
                        // truncated value: 333.7 becomes 333 and then 666, not 667.
                        if (!double.IsNaN(diagTopAnch)) TopDiagonalLength = 2 * (int)diagTopAnch;
                        break;
                    case "BottomDiagonal":
                        var diagBottomAnch = GetAnchoring(BottomDiagonalRebarBarType);
                        // Same doubling as the top diagonal, applied to the bottom diagonal's own
                        // bar type.
                        if (!double.IsNaN(diagBottomAnch)) BottomDiagonalLength = 2 * (int)diagBottomAnch;
                        break;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Every tag in CalculateAnchoring goes through this helper with both boolean arguments
        /// fixed at true and false, so changing them changes the result for all eight groups; being
        /// internal static, it can also be called in this assembly without an instance.
        /// </summary>
        internal static double GetAnchoring(RebarBarTypeWrapper rebarBarTypeWrapper) =>
            Command.GetAnchoringWithChangeTopMost(true, false, rebarBarTypeWrapper);
    }
}
