/*
 * Holds the main window's state flags and its collections of selected walls, plates, openings and
 * their groups, plus the routines that match items to groups, copy reinforcement settings between
 * selected groups and start reinforcement creation. The two matching methods scan the existing
 * groups and return the first one whose first member agrees with the new item on every enabled
 * criterion, or null when none agrees. Reinforcement checks the settings, the selections and
 * whether the active document has rebar shapes. It then stores the selected items in fields, sets
 * IsEnabled to false and passes CreateReinforcement to RenbeRiaEvent.Run. GetWallsWithInvalidCover
 * gathers the distinct existing walls behind the selected groups and skips any wall that has one
 * of three listed built-in parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using jalviTec.Application;
using jalviTec.Models;
using jalviTec.Views;
using ModPlusStyle.Controls.Dialogs;
using Reinforcement.Common.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Settings = jalviTec.Application.Settings;

// ReSharper disable ArrangeThisQualifier
// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable MergeCastWithTypeCheck
namespace jalviTec.ViewModels
{
    /// <summary>
    /// View model for <see cref="MainWindow"/>
    /// </summary>
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets a value indicating whether there is any value for <see cref="_previousSelectedWallIds"/> field
        /// </summary>
        public bool IsEnabledReselectWalls => _previousSelectedWallIds != null && _previousSelectedWallIds.Any();

        /// <summary>
        /// Gets or sets a value indicating whether analysis is enabled
        /// </summary>
        public bool IsEnableAnalysis
        {
            get => _isEnableAnalysis;
            set
            {
                // Returning early on an unchanged value keeps OnPropertyChanged from firing when
                // the same value is assigned again; the other two flag setters follow the same
                // rule.
                if (value == _isEnableAnalysis)
                    return;
                _isEnableAnalysis = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Reinforcement creation is enabled
        /// </summary>
        public bool IsEnableReinforcementCreation
        {
            get => _isEnableReinforcementCreation;
            set
            {
                if (value == _isEnableReinforcementCreation)
                    return;
                _isEnableReinforcementCreation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether plate joints setup is enabled
        /// </summary>
        public bool IsEnablePlateJointsSetup
        {
            get => _isEnablePlateJointsSetup;
            set
            {
                if (Equals(value, _isEnablePlateJointsSetup))
                    return;
                _isEnablePlateJointsSetup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether trial version message is visible
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Gets a value indicating whether no license message is visible
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>
        /// Gets a number of trial days left
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Gets a collection of selected adv. walls
        /// </summary>
        public ObservableCollection<AdvancedWall> SelectedAdvancedWalls { get; }

        /// <summary>
        /// Gets collection of all advanced walls
        /// </summary>
        private IEnumerable<AdvancedWall> AllAdvancedWalls
        {
            get
            {
                // Builds a new list on every read, with the selected walls first and then
                // _unprocessedAdvancedWalls. A wall found in both sources appears twice, and later
                // changes to either source do not alter a list that was already returned.
                var result = new List<AdvancedWall>();
                foreach (var selectedWall in SelectedAdvancedWalls)
                    result.Add(selectedWall);
                foreach (var unprocessedAdvancedWall in _unprocessedAdvancedWalls)
                    result.Add(unprocessedAdvancedWall);
                return result;
            }
        }

        /// <summary>
        /// Gets a collection of selected adv. plates
        /// </summary>
        public ObservableCollection<AdvancedPlate> SelectedAdvancedPlates { get; }

        /// <summary>
        /// Gets a collection of wall parameters
        /// </summary>
        public ObservableCollection<string> WallParameters { get; }

        /// <summary>
        /// Gets a collection of opening parameters
        /// </summary>
        public ObservableCollection<string> OpeningParameters { get; }

        /// <summary>
        /// Gets a collection of groups of adv. walls
        /// </summary>
        public ObservableCollection<GroupOfAdvancedWalls> GroupsOfAdvancedWalls { get; }

        /// <summary>
        /// Gets a collection of intersections
        /// </summary>
        public Lazy<ObservableCollection<WallsIntersection>> WallsIntersections => new Lazy<ObservableCollection<WallsIntersection>>(() =>
        {
            // Every read of WallsIntersections creates a new Lazy, so the caching comes from the
            // _wallsIntersections field and not from the Lazy. RetrieveIntersections runs only
            // when Value is read while that field is still null.
            if (_wallsIntersections == null)
                RetrieveIntersections();
            return _wallsIntersections;
        });

        /// <summary>
        /// Gets a collection of intersection groups
        /// </summary>
        public ObservableCollection<IntersectionsGroup> IntersectionGroups { get; }

        /// <summary>
        /// Gets a collection of groups of wall openings
        /// </summary>
        public ObservableCollection<GroupOfWallOpenings> GroupsOfWallOpenings { get; }

        /// <summary>
        /// Gets or sets a command for reinforcement creation
        /// </summary>
        public ICommand ReinforcementCommand { get; set; }

        /// <summary>
        /// Returns the first group whose first intersection matches the given one on every enabled
        /// criterion. With all flags false, the first non-empty group matches. Null means that no
        /// existing group fits.
        /// </summary>
        private IntersectionsGroup GetAllowableIntersectionsGroup(
            WallsIntersection wallsIntersection,
            bool groupByIntersectionType,
            bool groupByWallLevels,
            bool groupByWallWidths,
            bool groupByWallHeights,
            bool groupByWallParameter)
        {
            foreach (var intersectionGroup in IntersectionGroups)
            {
                // Only the first intersection stands for the group, so empty groups are skipped.
                // The explicit cast throws InvalidCastException if that item is not a
                // WallsIntersection.
                var groupIntersection = (WallsIntersection)intersectionGroup.Intersections.FirstOrDefault();
                if (groupIntersection == null)
                    continue;
                if (groupByIntersectionType && groupIntersection.IntersectionType != wallsIntersection.IntersectionType)
                    continue;
                // Sets ignore order and repeats, so widths {200, 250} and {250, 200, 200} count as
                // equal. Levels, heights and grouping parameters are compared the same way.
                if (groupByWallLevels && !new HashSet<string>(groupIntersection.Levels).SetEquals(wallsIntersection.Levels))
                    continue;
                if (groupByWallWidths && !new HashSet<int>(groupIntersection.Widths).SetEquals(wallsIntersection.Widths))
                    continue;
                if (groupByWallHeights && !new HashSet<int>(groupIntersection.Heights).SetEquals(wallsIntersection.Heights))
                    continue;
                if (groupByWallParameter && !new HashSet<string>(groupIntersection.ParametersForGrouping).SetEquals(wallsIntersection.ParametersForGrouping))
                    continue;
                return intersectionGroup;
            }

            return null;
        }

        /// <summary>
        /// Works like GetAllowableIntersectionsGroup: the first opening of each non-empty group
        /// stands for the group, and the first group that matches on the enabled criteria is
        /// returned, or null if none matches.
        /// </summary>
        private GroupOfWallOpenings GetAllowableGroupOfOpenings(AdvancedOpening advancedOpening, bool groupByWallWidth, bool groupBySize, bool groupByCategory, bool groupByParameter)
        {
            foreach (var groupOfWallOpenings in GroupsOfWallOpenings)
            {
                var first = groupOfWallOpenings.WallOpenings.FirstOrDefault();
                if (first == null)
                    continue;
                // This check does not depend on any flag, so single-formed and other openings
                // never end up in the same group.
                if (first.IsSingleFormed != advancedOpening.IsSingleFormed)
                    continue;
                if (groupByWallWidth && first.AdvancedWall.WidthInMm != advancedOpening.AdvancedWall.WidthInMm)
                    continue;
                // Size grouping needs both the height size group and the length size group to
                // match.
                if (groupBySize && (first.SizeGroupByHeight != advancedOpening.SizeGroupByHeight || first.SizeGroupByLength != advancedOpening.SizeGroupByLength))
                    continue;
                // Categories are cast to int so that the HashSet compares the values as sets.
                // Order and duplicates do not matter.
                if (groupByCategory && !new HashSet<int>(first.Categories.Select(c => (int)c)).SetEquals(advancedOpening.Categories.Select(c => (int)c)))
                    continue;
                if (groupByParameter && first.ParameterForGrouping != advancedOpening.ParameterForGrouping)
                    continue;
                return groupOfWallOpenings;
            }

            return null;
        }

        /// <summary>
        /// Copies the reinforcement data of the given group into every selected group, including
        /// the source group itself if it is selected. The message appears only after all copies are
        /// done.
        /// </summary>
        private async void CopyWallsReinforcementDataToSelectedGroup(GroupOfAdvancedWalls groupOfAdvancedWalls)
        {
            foreach (var group in GroupsOfAdvancedWalls)
            {
                if (!group.Selected)
                    continue;

                group.ReinforcementData.SetFrom(groupOfAdvancedWalls.ReinforcementData);
            }

            await DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m23"), string.Empty);
        }

        /// <summary>
        /// Same as the wall version, but for opening groups, with the selection filtered by Where.
        /// </summary>
        private async void CopyOpeningReinforcementDataToSelectedGroup(GroupOfWallOpenings groupOfWallOpenings)
        {
            foreach (var group in GroupsOfWallOpenings.Where(p => p.Selected))
            {
                group.ReinforcementData.SetFrom(groupOfWallOpenings.ReinforcementData);
            }

            await DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m23"), string.Empty);
        }

        /// <summary>
        /// Copies the plate reinforcement data into every selected plate in SelectedAdvancedPlates
        /// and then shows the same message.
        /// </summary>
        private async void CopyPlateReinforcementToSelectedPlates(AdvancedPlate advancedPlate)
        {
            foreach (var plate in SelectedAdvancedPlates)
            {
                if (!plate.Selected)
                    continue;

                plate.ReinforcementData.SetFrom(advancedPlate.ReinforcementData);
            }

            await DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("m23"), string.Empty);
        }

        private void RemoveNotExists()
        {
            // The loop runs from the end so that RemoveAt does not shift entries that have not
            // been checked yet.
            for (int i = SelectedAdvancedWalls.Count - 1; i >= 0; i--)
            {
                if (!SelectedAdvancedWalls[i].StillExists())
                    SelectedAdvancedWalls.RemoveAt(i);
            }
        }

        private void Reinforcement()
        {
            // With all four creation options turned off there is nothing to build, so the user is
            // warned and the method stops.
            if (!Settings.Instance.CreateBackgroundReinforcement &&
                !Settings.Instance.CreateIntersectionsReinforcement &&
                !Settings.Instance.CreateOpeningsReinforcement &&
                !Settings.Instance.CreatePlateJointBarsReinforcement)
            {
                MessageBox.Show(Language.GetItem("m24"), MessageBoxIcon.Alert);
                return;
            }

            // ToList takes the current selection of each collection into its own list. If all four
            // lists are empty the method stops with a warning.
            var selectedWallGroups = GroupsOfAdvancedWalls.Where(g => g.Selected).ToList();
            var selectedIntersectionGroups = IntersectionGroups.Where(g => g.Selected).ToList();
            var selectedOpeningGroups = GroupsOfWallOpenings.Where(g => g.Selected).ToList();
            var selectedAdvancedPlates = SelectedAdvancedPlates.Where(p => p.Selected).ToList();

            if (!selectedOpeningGroups.Any() && !selectedWallGroups.Any() && !selectedIntersectionGroups.Any() && !selectedAdvancedPlates.Any())
            {
                MessageBox.Show(Language.GetItem("m25"), MessageBoxIcon.Alert);
                return;
            }
            
            // rebar shape analysis
            List<Element> rebarShapes = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfClass(typeof(RebarShape))
                .WhereElementIsElementType()
                .ToList();
            // With no rebar shape types in the active document, creation goes on only if the user
            // answers yes. Otherwise the method returns before IsEnabled is changed.
            if (!rebarShapes.Any())
            {
                if (!MessageBox.ShowYesNo(Language.GetItem("m27"), MessageBoxIcon.Question))
                    return;
            }

            // The view model is disabled before the work is handed to RenbeRiaEvent.Run. It is set
            // only after every check has passed, so an early return leaves it enabled.
            IsEnabled = false;

            // The selections were copied into lists above, so the queued work uses what was
            // selected when the command ran, even if the window changes later.
            _selectedWallGroups = selectedWallGroups;
            _selectedIntersectionGroups = selectedIntersectionGroups;
            _selectedOpeningGroups = selectedOpeningGroups;
            _selectedAdvancedPlates = selectedAdvancedPlates;
            RenbeRiaEvent.Run(CreateReinforcement);
        }

        private IEnumerable<Wall> GetWallsWithInvalidCover(
            IEnumerable<GroupOfAdvancedWalls> selectedGroupsOfAdvancedWalls,
            IEnumerable<IntersectionsGroup> selectedGroupsOfIntersections,
            IEnumerable<GroupOfWallOpenings> selectedGroupsOfOpenings)
        {
            // Walls that have any of these three built-in parameters in their ParametersMap are
            // left out of the result.
            var invisiblePropertyParameters = new List<BuiltInParameter>
            {
                (BuiltInParameter)(-1013435),
                (BuiltInParameter)(-1013436),
                (BuiltInParameter)(-1013437)
            };
            // Keying by ElementId removes duplicates across all three passes, so a wall reached
            // through several groups, intersections or openings is added only once.
            var dict = new Dictionary<ElementId, Wall>();
            foreach (var @group in selectedGroupsOfAdvancedWalls)
            {
                // Walls that no longer exist in the model are skipped before any of their
                // parameters are read.
                foreach (var advancedWall in @group.AdvancedWalls.Where(w => ElementUtils.ElementExists(w)))
                {
                    // A wall already in the dictionary is skipped before its parameters are
                    // scanned.
                    if (dict.ContainsKey(advancedWall.Wall.Id))
                        continue;
                    
                    var hasInvisibleProperties = false;
                    // The cast to InternalDefinition throws InvalidCastException if a parameter's
                    // Definition is of another type. The scan stops at the first listed parameter
                    // it finds.
                    foreach (Parameter p in advancedWall.Wall.ParametersMap)
                    {
                        if (invisiblePropertyParameters.Contains(((InternalDefinition)p.Definition).BuiltInParameter))
                        {
                            hasInvisibleProperties = true;
                            break;
                        }
                    }

                    if (hasInvisibleProperties)
                        continue;

                    if (!dict.ContainsKey(advancedWall.Wall.Id))
                        dict.Add(advancedWall.Wall.Id, advancedWall.Wall);
                }
            }

            foreach (var group in selectedGroupsOfIntersections)
            {
                // An intersection is skipped as a whole if any of its elements no longer exists.
                // Of the remaining elements, only the AdvancedWall ones are checked.
                foreach (var intersection in group.Intersections.Where(i => i.Elements.All(e => ElementUtils.ElementExists(e))))
                {
                    foreach (var advancedWall in intersection.Elements.OfType<AdvancedWall>())
                    {
                        if (dict.ContainsKey(advancedWall.Wall.Id))
                            continue;
                        
                        var hasInvisibleProperties = false;
                        foreach (Parameter p in advancedWall.Wall.ParametersMap)
                        {
                            if (invisiblePropertyParameters.Contains(((InternalDefinition)p.Definition).BuiltInParameter))
                            {
                                hasInvisibleProperties = true;
                                break;
                            }
                        }

                        if (hasInvisibleProperties)
                            continue;

                        if (!dict.ContainsKey(advancedWall.Wall.Id))
                            dict.Add(advancedWall.Wall.Id, advancedWall.Wall);
                    }
                }
            }

            foreach (var group in selectedGroupsOfOpenings)
            {
                foreach (var wallOpening in group.WallOpenings)
                {
                    var advWall = wallOpening.AdvancedWall;
                    // ReSharper disable once InvertIf
                    if (ElementUtils.ElementExists(advWall))
                    {
                        if (dict.ContainsKey(advWall.Wall.Id))
                            continue;
                        
                        var hasInvisibleProperties = false;
                        foreach (Parameter p in advWall.Wall.ParametersMap)
                        {
                            if (invisiblePropertyParameters.Contains(((InternalDefinition)p.Definition).BuiltInParameter))
                            {
                                hasInvisibleProperties = true;
                                break;
                            }
                        }

                        if (hasInvisibleProperties)
                            continue;
                        
                        if (!dict.ContainsKey(advWall.Wall.Id))
                            dict.Add(advWall.Wall.Id, advWall.Wall);
                    }
                }
            }

            // Returns a deferred Select over the dictionary's values, so the walls are read from
            // the dictionary when the caller enumerates the result.
            return dict.Select(p => p.Value);
        }
    }
}
