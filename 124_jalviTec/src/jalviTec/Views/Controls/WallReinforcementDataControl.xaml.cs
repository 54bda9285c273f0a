/*
 * Edits the reinforcement data of either one wall or a group of walls, and keeps input limits and
 * warning text in line with wall width and bar diameters. Assigning GroupOrAdvancedWall shows the
 * setup grids, makes the item's reinforcement data the DataContext and collects wall widths. It
 * then recalculates the vertical binding limit and the cover message. Diameter, binding and
 * location change handlers rerun the same calculations from the current DataContext and the stored
 * widths. The narrowest wall always drives the limits, so one value fits every wall in a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using ModPlusStyle.Controls;

namespace jalviTec.Views.Controls
{
    /// <inheritdoc />
    public partial class WallReinforcementDataControl : UserControl
    {
        /// <summary>The group or advanced wall property</summary>
        public static readonly DependencyProperty GroupOrAdvancedWallProperty =
            DependencyProperty.Register(
                nameof(GroupOrAdvancedWall), typeof(object),
                typeof(WallReinforcementDataControl), new PropertyMetadata(default(AdvancedWall)));

        /// <summary>
        /// One width per wall, in feet (converted with FtToMm before use). The list is rebuilt on
        /// each assignment of GroupOrAdvancedWall.
        /// </summary>
        private List<double> _wallsWidth;

        /// <inheritdoc />
        public WallReinforcementDataControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // Setup grids stay hidden until an item is assigned.
            ChangeSetupGridsVisibility(false);
        }

        /// <summary>Группа стен или единичная стена</summary>
        public object GroupOrAdvancedWall
        {
            get => GetValue(GroupOrAdvancedWallProperty);
            set
            {
                // Grids become visible for any value. If the value is neither a group nor a single
                // wall, DataContext keeps its old value and the width list stays empty.
                ChangeSetupGridsVisibility(true);
                SetValue(GroupOrAdvancedWallProperty, value);
                // A new list, so widths from a previously shown item are not carried over.
                _wallsWidth = new List<double>();
                if (value is GroupOfAdvancedWalls g)
                {
                    DataContext = g.ReinforcementData;
                    foreach (var advancedWall in g.AdvancedWalls)
                        _wallsWidth.Add(advancedWall.Wall.Width);
                }
                else if (value is AdvancedWall a)
                {
                    DataContext = a.ReinforcementData;
                    _wallsWidth.Add(a.Wall.Width);
                }

                // Limits are recalculated before the message text is built.
                FillVerticalRebarsBindingByRules();
                ShowMessageAboutReinforcementCover();
            }
        }

        private void FillVerticalRebarsBindingByRules()
        {
            // With no known walls, the binding range falls back to 20 to 100.
            if (_wallsWidth == null || _wallsWidth.Count == 0)
            {
                NumVerticalBinding.Maximum = 100;
                NumVerticalBinding.Minimum = 20;
            }
            else
            {
                // If the numeric box is empty, nothing is changed. In this branch only Maximum is
                // set, and Minimum keeps its earlier value.
                if (NumVerticalBinding.Value.HasValue)
                {
                    if (DataContext is WallReinforcementData wr)
                    {
                        if (_wallsWidth != null && _wallsWidth.Any())
                        {
                            var verticalBinding = wr.VerticalBinding;

                            // The narrowest wall is used so the binding fits every wall in a
                            // group.
                            var wallWidth = _wallsWidth.Min().FtToMm();
                            var verticalDiam = wr.VerticalRebarBarType.NominalDiameterMm;
                            var horizontalDiam = wr.HorizontalRebarBarType.NominalDiameterMm;
                            var location = wr.HorizontalLocation;

                            // Example: a 200 mm wall with 12 mm vertical bars gives (200 - 10 -
                            // 12) / 2 = 89. With Inside location and 10 mm horizontal bars, it
                            // gives (200 - 10 - 12 - 10) / 2 = 84.
                            var setMaximum = (wallWidth - 10 - verticalDiam) / 2;
                            if (location == BackgroundHorizontalRebarsLocation.Inside)
                                setMaximum = (wallWidth - 10 - verticalDiam - horizontalDiam) / 2;

                            NumVerticalBinding.Maximum = setMaximum;
                            // The value is only ever lowered. The check reads VerticalBinding from
                            // the data object, not the numeric box's value.
                            if (verticalBinding > setMaximum)
                                NumVerticalBinding.Value = setMaximum;
                        }
                    }
                }
            }
        }

        private void ShowMessageAboutReinforcementCover()
        {
            if (DataContext is WallReinforcementData wr)
            {
                // Any exception from the calculation is shown in the exception box instead of
                // leaving the event handler.
                try
                {
                    var location = wr.HorizontalLocation;
                    var horizontalDiam = wr.HorizontalRebarBarType.NominalDiameterMm;
                    var verticalDiam = wr.VerticalRebarBarType.NominalDiameterMm;
                    var verticalBinding = wr.VerticalBinding;

                    string message;
                    if (location == BackgroundHorizontalRebarsLocation.Inside)
                    {
                        // Example: binding 30 with a 12 mm vertical bar gives a cover of 30 - 6 =
                        // 24.
                        var cover = verticalBinding - verticalDiam / 2;
                        message = $"{ModPlusAPI.Language.GetItem("h139")} {cover} {ModPlusAPI.Language.GetCommonItem("mm")}";
                    }
                    else
                    {
                        // Outside also subtracts the horizontal bar diameter. Example: binding 30,
                        // 12 mm vertical bar and 10 mm horizontal bar give 30 - 6 - 10 = 14.
                        var cover = verticalBinding - verticalDiam / 2 - horizontalDiam;
                        message = $"{ModPlusAPI.Language.GetItem("h140")} {cover} {ModPlusAPI.Language.GetCommonItem("mm")}";
                    }

                    if (_wallsWidth != null && _wallsWidth.Count > 0)
                    {
                        var wallWidth = _wallsWidth.Min().FtToMm();
                        // This is the clear gap between the two vertical bar layers, rounded to
                        // 0.1 mm. Example: 200 - 30 * 2 - 12 = 128.
                        var actualDistanceBetweenVerticalBars =
                            Math.Round(wallWidth - verticalBinding * 2 - verticalDiam, 1);
                        message +=
                            $". {ModPlusAPI.Language.GetItem("h237")} {actualDistanceBetweenVerticalBars} {ModPlusAPI.Language.GetCommonItem("mm")}";

                        if (location == BackgroundHorizontalRebarsLocation.Outside)
                        {
                            // With Outside location, the vertical rod warning appears when the gap
                            // is below 50 mm.
                            TbMessageAboutInvalidDistanceBetweenVerticalRods.Visibility =
                                actualDistanceBetweenVerticalBars < 50 ? Visibility.Visible : Visibility.Collapsed;
                            TbMessageAboutInvalidDistanceBetweenHorizontalRods.Visibility =
                                Visibility.Collapsed;
                        }
                        else
                        {
                            // Recalculated without rounding, and now subtracting both horizontal
                            // bars. Example: 128 - 10 * 2 = 108. The message text keeps the
                            // earlier value.
                            actualDistanceBetweenVerticalBars =
                                wallWidth - verticalBinding * 2 - verticalDiam - horizontalDiam * 2;
                            // With Inside location, the horizontal rod warning appears below 25
                            // mm.
                            TbMessageAboutInvalidDistanceBetweenHorizontalRods.Visibility =
                                actualDistanceBetweenVerticalBars < 25 ? Visibility.Visible : Visibility.Collapsed;
                            TbMessageAboutInvalidDistanceBetweenVerticalRods.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // Without wall widths no gap can be checked, so both warnings are hidden.
                        TbMessageAboutInvalidDistanceBetweenVerticalRods.Visibility = Visibility.Collapsed;
                        TbMessageAboutInvalidDistanceBetweenHorizontalRods.Visibility = Visibility.Collapsed;
                    }

                    TbMessageAboutCover.Text = message;
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            }
        }

        private void VerticalRebarBarType_OnOnDiameterChanged(object sender, EventArgs e)
        {
            FillVerticalRebarsBindingByRules();
            ShowMessageAboutReinforcementCover();
            // A vertical diameter change also moves the additional bar indent range, because that
            // range depends on the vertical diameter.
            SetMinMaxForEndVerticalAdditionalBarIndent();
        }

        private void NumVerticalBinding_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // A binding change only refreshes the message and does not recalculate the limit.
            ShowMessageAboutReinforcementCover();
        }

        private void HorizontalRebarBarType_OnOnDiameterChanged(object sender, EventArgs e)
        {
            FillVerticalRebarsBindingByRules();
            // The horizontal diameter does not enter the indent range, so that range is left
            // unchanged.
            ShowMessageAboutReinforcementCover();
        }

        private void CbHorizontalLocation_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Location decides whether the horizontal diameter reduces the binding limit and which
            // cover formula applies.
            FillVerticalRebarsBindingByRules();
            ShowMessageAboutReinforcementCover();
        }

        private void EndVerticalAdditionalBarDiameter_OnOnDiameterChanged(object sender, EventArgs e)
        {
            SetMinMaxForEndVerticalAdditionalBarIndent();
        }

        private void SetMinMaxForEndVerticalAdditionalBarIndent()
        {
            if (DataContext is WallReinforcementData wr)
            {
                var verticalDiam = wr.VerticalRebarBarType.NominalDiameterMm;
                var verticalStep = wr.VerticalStep;
                var additionDiam = wr.EndVerticalAdditionalBarRebarBarType.NominalDiameterMm;

                // Example: a 12 mm vertical bar, 16 mm additional bar and 200 mm step give a
                // minimum of 6 + 1 + 8 = 15 and a maximum of 200 - 12 - 1 - 8 = 179.
                var minIndex = verticalDiam / 2 + 1 + additionDiam / 2;
                var maxIndex = verticalStep - verticalDiam - 1 - additionDiam / 2;

                var numericEndVerticalAdditionalBarExtremeRebarIndent = NbEndVerticalAdditionalBarExtremeRebarIndent;
                numericEndVerticalAdditionalBarExtremeRebarIndent.Minimum = minIndex;
                numericEndVerticalAdditionalBarExtremeRebarIndent.Maximum = maxIndex;
                // An existing value is clamped into the new range. An empty box is left empty.
                if (numericEndVerticalAdditionalBarExtremeRebarIndent.Value.HasValue)
                {
                    if (numericEndVerticalAdditionalBarExtremeRebarIndent.Value.Value > maxIndex)
                        numericEndVerticalAdditionalBarExtremeRebarIndent.Value = maxIndex;
                    if (numericEndVerticalAdditionalBarExtremeRebarIndent.Value.Value < minIndex)
                        numericEndVerticalAdditionalBarExtremeRebarIndent.Value = minIndex;
                }
            }
        }

        private void ChangeSetupGridsVisibility(bool isVisible)
        {
            // Finds every descendant Grid and keeps only those whose name starts with "SetupGrid".
            var gridElements = VisualTreeHelpers.FindChildren<Grid>(this);
            var needUpdateGrids = gridElements.Where(g => g.Name.StartsWith("SetupGrid"));
            foreach (var grid in needUpdateGrids)
                grid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
