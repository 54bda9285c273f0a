/*
 * Drives a WPF panel that configures reinforcement of plate joints along middle walls and along
 * outer walls. It keeps its visibility, limits and derived readouts in step with a
 * PlateJointsReinforcementData bound as DataContext. When that data arrives, the setup grids are
 * shown and both bottom-offset inputs are capped from the parent plate's thickness, while
 * joint-type selection toggles the anchoring radius grid and the bend pictures. Changes to a
 * diameter, bottom offset or in-plate anchoring length rerun a per-side calculation that derives a
 * bend radius and a tail length and writes them, or localized error messages, into text blocks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using jalviTec.Enums;
using jalviTec.Models.ReinforcementAdvancedData;
using Reinforcement.Common.Services;
using ModPlusStyle.Controls;
using jalviTec.Views.Validations;
using Autodesk.Revit.DB.Structure;
using Language = ModPlusAPI.Language;

namespace jalviTec.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для PlateJointsReinforcementDataControl.xaml
    /// </summary>
    public partial class PlateJointsReinforcementDataControl
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PlateJointsReinforcementDataControl"/>
        /// </summary>
        public PlateJointsReinforcementDataControl()
        {
            InitializeComponent();
            // Styles and localized strings are applied to this control's own resource dictionary,
            // so this must run after InitializeComponent has loaded that dictionary.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // Setup grids start collapsed and are revealed only by OnDataContextChanged once a
            // PlateJointsReinforcementData is bound; nothing in this class collapses them again.
            ChangeSetupGridsVisibility(false);
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Reacts to a new DataContext by showing the setup grids and setting the upper bound of
        /// both bottom-offset inputs; a value of any other type is ignored.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is PlateJointsReinforcementData)
            {
                ChangeSetupGridsVisibility(true);

                if (DataContext is PlateJointsReinforcementData data && data.ParentAdvancedPlate != null)
                {
                    // The cast truncates toward zero, so a thickness of 200 gives 191, 200.7 also
                    // gives 191, and a thickness below 9 yields a negative bound.
                    var maxOffset = (int)(data.ParentAdvancedPlate.Thickness - 9);

                    // The numeric input and its validation range get the same bound, and a stored
                    // offset above it is lowered to it, so the data does not start out of range.
                    NumByMiddleWallsFromPlateBottomOffset.Maximum = ByMiddleWallsFromPlateBottomOffsetRange.MaxValue = maxOffset;
                    if (data.ByMiddleWallsFromPlateBottomOffset > maxOffset)
                        data.ByMiddleWallsFromPlateBottomOffset = maxOffset;

                    NumByOuterWallsFromPlateBottomOffset.Maximum = ByOuterWallsFromPlateBottomOffsetRange.MaxValue = maxOffset;
                    if (data.ByOuterWallsFromPlateBottomOffset > maxOffset)
                        data.ByOuterWallsFromPlateBottomOffset = maxOffset;

                    // Plate thickness is echoed into the picture annotations on both sides in
                    // invariant culture, so a dot is always the decimal separator.
                    ByMiddleWallsTbPlateThickness1.Text = ByMiddleWallsTbPlateThickness2.Text =
                        data.ParentAdvancedPlate.Thickness.ToString(CultureInfo.InvariantCulture);
                    ByOuterWallsTbPlateThickness1.Text = ByOuterWallsTbPlateThickness2.Text =
                        data.ParentAdvancedPlate.Thickness.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // Without a parent plate there is no thickness to derive a bound from, so a
                    // fixed bound of 1000 is used for both sides.
                    NumByMiddleWallsFromPlateBottomOffset.Maximum = ByMiddleWallsFromPlateBottomOffsetRange.MaxValue = 1000;
                    NumByOuterWallsFromPlateBottomOffset.Maximum = ByOuterWallsFromPlateBottomOffsetRange.MaxValue = 1000;
                }
            }
        }

        /// <summary>
        /// Only toggles visibility for the middle-wall joint type; it does not rerun the segment
        /// calculation, which itself acts only for TypeA and TypeB.
        /// </summary>
        private void CbByMiddleWallsJointsType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is PlateJointsReinforcementData data)
            {
                // TypeA and TypeB show the radius grid with the big-bend picture, and TypeE and
                // TypeF show it with the standard-bend picture; other types collapse the grid and
                // leave both bend pictures as they were.
                if (data.ByMiddleWallsJointsType == PlateJointsType.TypeA ||
                    data.ByMiddleWallsJointsType == PlateJointsType.TypeB)
                {
                    ByMiddleWallsGridRadiusAnchoring.Visibility = Visibility.Visible;
                    ByMiddleWallsImgAnchoringWithBigBend.Visibility = Visibility.Visible;
                    ByMiddleWallsImgAnchoringWithStandardBend.Visibility = Visibility.Collapsed;
                }
                else if (data.ByMiddleWallsJointsType == PlateJointsType.TypeE ||
                    data.ByMiddleWallsJointsType == PlateJointsType.TypeF)
                {
                    ByMiddleWallsGridRadiusAnchoring.Visibility = Visibility.Visible;
                    ByMiddleWallsImgAnchoringWithBigBend.Visibility = Visibility.Collapsed;
                    ByMiddleWallsImgAnchoringWithStandardBend.Visibility = Visibility.Visible;
                }
                else
                {
                    ByMiddleWallsGridRadiusAnchoring.Visibility = Visibility.Collapsed;
                }

                // The main picture is shown only when a parent plate exists, whatever the joint
                // type.
                ByMiddleWallsImage.Visibility = data.ParentAdvancedPlate != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Outer-wall counterpart of the middle-wall selection handler, with the same mapping from
        /// type to visibility.
        /// </summary>
        private void TbByOuterWallsJointsType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is PlateJointsReinforcementData data)
            {
                if (data.ByOuterWallsJointsType == PlateJointsType.TypeA ||
                    data.ByOuterWallsJointsType == PlateJointsType.TypeB)
                {
                    ByOuterWallsGridRadiusAnchoring.Visibility = Visibility.Visible;
                    ByOuterWallsImgAnchoringWithBigBend.Visibility = Visibility.Visible;
                    ByOuterWallsImgAnchoringWithStandardBend.Visibility = Visibility.Collapsed;
                }
                else if (data.ByOuterWallsJointsType == PlateJointsType.TypeE ||
                    data.ByOuterWallsJointsType == PlateJointsType.TypeF)
                {
                    ByOuterWallsGridRadiusAnchoring.Visibility = Visibility.Visible;
                    ByOuterWallsImgAnchoringWithBigBend.Visibility = Visibility.Collapsed;
                    ByOuterWallsImgAnchoringWithStandardBend.Visibility = Visibility.Visible;
                }
                else
                {
                    ByOuterWallsGridRadiusAnchoring.Visibility = Visibility.Collapsed;
                }

                ByOuterWallsImage.Visibility = data.ParentAdvancedPlate != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The diameter feeds both l1 and r, so the derived radius and tail are recalculated.
        /// </summary>
        private void ByMiddleWalls_OnOnDiameterChanged(object sender, EventArgs e)
        {
            CalculateInPlateRebarSegmentsByMiddleWalls();
        }

        private void ByOuterWalls_OnDiameterChanged(object sender, EventArgs e)
        {
            CalculateInPlateRebarSegmentsByOuterWalls();
        }

        /// <summary>
        /// Shows how deep the bar sits, as thickness minus bottom offset rounded to one decimal
        /// (thickness 200 and offset 50 give 150), then recalculates; without a parent plate both
        /// readouts are blanked and no calculation runs.
        /// </summary>
        private void NumByMiddleWallsFromPlateBottomOffset_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (DataContext is PlateJointsReinforcementData data && data.ParentAdvancedPlate != null)
            {
                ByMiddleWallsTbRebarInPlateDeep1.Text = ByMiddleWallsTbRebarInPlateDeep2.Text = 
                    Math.Round(data.ParentAdvancedPlate.Thickness - data.ByMiddleWallsFromPlateBottomOffset, 1)
                        .ToString(CultureInfo.InvariantCulture);
                CalculateInPlateRebarSegmentsByMiddleWalls();
            }
            else
            {
                ByMiddleWallsTbRebarInPlateDeep1.Text = ByMiddleWallsTbRebarInPlateDeep2.Text = string.Empty;
            }
        }

        /// <summary>
        /// Outer-wall counterpart, with the same depth formula and recalculation.
        /// </summary>
        private void NumByOuterWallsFromPlateBottomOffset_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (DataContext is PlateJointsReinforcementData data && data.ParentAdvancedPlate != null)
            {
                ByOuterWallsTbRebarInPlateDeep1.Text = ByOuterWallsTbRebarInPlateDeep2.Text =
                    Math.Round(data.ParentAdvancedPlate.Thickness - data.ByOuterWallsFromPlateBottomOffset, 1)
                        .ToString(CultureInfo.InvariantCulture);
                CalculateInPlateRebarSegmentsByOuterWalls();
            }
            else
            {
                ByOuterWallsTbRebarInPlateDeep1.Text = ByOuterWallsTbRebarInPlateDeep2.Text = string.Empty;
            }
        }

        /// <summary>
        /// The anchoring length appears in both the numerator and the denominator of r, so any
        /// change to it reruns the calculation.
        /// </summary>
        private void TbByMiddleWallsInPlateAnchoring_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            CalculateInPlateRebarSegmentsByMiddleWalls();
        }

        private void TbByOuterWallsInPlateAnchoring_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            CalculateInPlateRebarSegmentsByOuterWalls();
        }
        
        /// <summary>
        /// For TypeA or TypeB middle-wall joints on a plate, derives the bend radius r and the
        /// remaining tail length l2, writes them rounded into text blocks and collects error
        /// messages in TbByMiddleWallsError. Worked case: thickness 200, offset 50, diameter 12 and
        /// anchoring 400 give l1 = 144, r ≈ 109.7 and l2 ≈ 193.
        /// </summary>
        private void CalculateInPlateRebarSegmentsByMiddleWalls()
        {
            // Cleared first so that messages from an earlier run do not linger, since later steps
            // append to it.
            TbByMiddleWallsError.Text = string.Empty;
            // For any other joint type, or when there is no parent plate, the radius and tail
            // readouts are blanked instead.
            if (DataContext is PlateJointsReinforcementData data &&
                data.ParentAdvancedPlate != null &&
                (data.ByMiddleWallsJointsType == PlateJointsType.TypeA || 
                 data.ByMiddleWallsJointsType == PlateJointsType.TypeB))
            {
                try
                {
                    // l1 is the plate thickness less the bottom offset and half the diameter: 200
                    // - 50 - 6 = 144 in the worked case.
                    var l1 = data.ParentAdvancedPlate.Thickness - 
                             data.ByMiddleWallsFromPlateBottomOffset - 
                             data.ByMiddleWallsRebarBarType.ModelDiameterMm / 2;
                    // r = 10d(A - l1) / (A - 10d), with d the diameter and A the anchoring length:
                    // 120 × 256 / 280 ≈ 109.71. When A lies between l1 and 10d, the numerator and
                    // denominator have opposite signs and r is negative.
                    var r = (10 * data.ByMiddleWallsRebarBarType.ModelDiameterMm * (data.ByMiddleWallsInPlateAnchoring - l1)) /
                            (data.ByMiddleWallsInPlateAnchoring - 10 * data.ByMiddleWallsRebarBarType.ModelDiameterMm);
                    // A radius of zero or less goes to the else branch, which reports only the m32
                    // message and leaves the radius and tail readouts as they were.
                    if (r > 0)
                    {
                        // realR subtracts half the diameter (109.71 - 6 ≈ 103.71) and is compared
                        // with the normative bend radius for a deformed bar of this type; falling
                        // short sets the m31 message, but the radius is still displayed.
                        var realR = r - data.ByMiddleWallsRebarBarType.ModelDiameterMm / 2;
                        if (realR < RebarBendRuleService.Instance.GetNormativeBendRadiusInMm(
                                data.ByMiddleWallsRebarBarType, RebarDeformationType.Deformed))
                        {
                            TbByMiddleWallsError.Text = Language.GetItem("m31");
                        }

                        ByMiddleWallsTbRadius.Text =
                            Math.Round(r, 1).ToString(CultureInfo.InvariantCulture);

                        // l2 is the anchoring length left after the straight part l1 - r and the
                        // quarter arc πr/2: 400 - 34.29 - 172.34 ≈ 193.37, shown as 193.
                        var l2 = data.ByMiddleWallsInPlateAnchoring - (l1 - r) - Math.PI * r / 2;
                        // A tail of zero or less adds the m32 message, on a new line if m31 is
                        // already present, and the non-positive value is still displayed.
                        if (l2 <= 0)
                        {
                            if (!string.IsNullOrEmpty(TbByMiddleWallsError.Text))
                            {
                                TbByMiddleWallsError.Text += Environment.NewLine + Language.GetItem("m32");
                            }
                            else
                            {
                                TbByMiddleWallsError.Text = Language.GetItem("m32");
                            }
                        }

                        ByMiddleWallsTbTailLength.Text =
                            Math.Round(l2, 0).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(TbByMiddleWallsError.Text))
                        {
                            TbByMiddleWallsError.Text += Environment.NewLine + Language.GetItem("m32");
                        }
                        else
                        {
                            TbByMiddleWallsError.Text = Language.GetItem("m32");
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from the calculation or from the bend-rule lookup replaces all
                    // messages collected so far with the exception's text.
                    TbByMiddleWallsError.Text = exception.Message;
                }
            }
            else
            {
                ByMiddleWallsTbTailLength.Text = string.Empty;
                ByMiddleWallsTbRadius.Text = string.Empty;
            }
        }

        /// <summary>
        /// Copy of the middle-wall calculation for the outer walls, using the outer-wall joint
        /// type, offset, bar type and anchoring length and writing to the outer-wall text blocks.
        /// </summary>
        private void CalculateInPlateRebarSegmentsByOuterWalls()
        {
            TbByOuterWallsError.Text = string.Empty;
            if (DataContext is PlateJointsReinforcementData data &&
                data.ParentAdvancedPlate != null &&
                (data.ByOuterWallsJointsType == PlateJointsType.TypeA ||
                 data.ByOuterWallsJointsType == PlateJointsType.TypeB))
            {
                try
                {
                    // This mirrors the middle-wall calculation and, like it, uses the bar type's
                    // ModelDiameterMm.
                    var l1 = data.ParentAdvancedPlate.Thickness -
                             data.ByOuterWallsFromPlateBottomOffset -
                             data.ByOuterWallsRebarBarType.ModelDiameterMm / 2;
                    // Same radius formula as the middle-wall side, so the same worked numbers give
                    // the same r, realR and l2.
                    var r = (10 * data.ByOuterWallsRebarBarType.ModelDiameterMm * (data.ByOuterWallsInPlateAnchoring - l1)) /
                            (data.ByOuterWallsInPlateAnchoring - 10 * data.ByOuterWallsRebarBarType.ModelDiameterMm);
                    if (r > 0)
                    {
                        var realR = r - data.ByOuterWallsRebarBarType.ModelDiameterMm / 2;
                        if (realR < RebarBendRuleService.Instance.GetNormativeBendRadiusInMm(
                                data.ByOuterWallsRebarBarType, RebarDeformationType.Deformed))
                        {
                            TbByOuterWallsError.Text = Language.GetItem("m31");
                        }

                        ByOuterWallsTbRadius.Text =
                            Math.Round(r, 1).ToString(CultureInfo.InvariantCulture);

                        var l2 = data.ByOuterWallsInPlateAnchoring - (l1 - r) - Math.PI * r / 2;
                        if (l2 <= 0)
                        {
                            if (!string.IsNullOrEmpty(TbByOuterWallsError.Text))
                            {
                                TbByOuterWallsError.Text += Environment.NewLine + Language.GetItem("m32");
                            }
                            else
                            {
                                TbByOuterWallsError.Text = Language.GetItem("m32");
                            }
                        }

                        ByOuterWallsTbTailLength.Text =
                            Math.Round(l2, 0).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(TbByOuterWallsError.Text))
                        {
                            TbByOuterWallsError.Text += Environment.NewLine + Language.GetItem("m32");
                        }
                        else
                        {
                            TbByOuterWallsError.Text = Language.GetItem("m32");
                        }
                    }
                }
                catch (Exception exception)
                {
                    // As on the middle-wall side, the exception text overwrites earlier messages.
                    TbByOuterWallsError.Text = exception.Message;
                }
            }
            else
            {
                ByOuterWallsTbTailLength.Text = string.Empty;
                ByOuterWallsTbRadius.Text = string.Empty;
            }
        }

        /// <summary>
        /// Switches every Grid found under this control whose name begins with SetupGrid, so a new
        /// setup section joins this toggle just by following that naming.
        /// </summary>
        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            foreach (var setupGrid in VisualTreeHelpers.FindChildren<Grid>(this).Where(g => g.Name.StartsWith("SetupGrid")))
            {
                setupGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
