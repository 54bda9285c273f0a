/*
 * Wraps one Revit level for a tree view, with its elevation in millimetres, a child list of
 * FunctionalPurposeContainer groups, and expansion and selection state.
 */
using System;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI.Mvvm;
using System.Collections.ObjectModel;

namespace dorsaNix.Models
{
    internal class LevelContainer : ObservableObject
    {
        public LevelContainer(Level level)
        {
            Level = level;
            // Level.Elevation is in feet; it is rounded to 6 decimals of a foot before FtToMm
            // converts it.
            ElevationMm = Math.Round(level.Elevation, 6).FtToMm();

            FunctionalPurposeContainers = new ObservableCollection<FunctionalPurposeContainer>();
        }

        public Level Level { get; }

        public double ElevationMm { get; }

        /// <summary>
        /// Levels start expanded, unlike FunctionalPurposeContainer groups, which start collapsed.
        /// </summary>
        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<FunctionalPurposeContainer> FunctionalPurposeContainers { get; }
    }
}
