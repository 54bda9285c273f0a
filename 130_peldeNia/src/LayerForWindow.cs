/*
 * Holds one layer as a row for the layer grid of a WPF window, and supplies two comparers keyed on
 * the layer name. LayerForWindow raises PropertyChanged from its setters, so bound cells refresh
 * when code such as the window's toggle buttons changes a value. The five color-related setters
 * return early when the value is unchanged, while the rest raise the event on every assignment.
 * LayerForWindowComparer lets a list detect a row whose name is already present, and
 * LayerForWindowSortComparer orders rows by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ModPlusAPI.Mvvm;
using Teigha.Colors;
using MpColor = System.Windows.Media.Color;

namespace peldeNia
{
    /// <summary>
    /// The plain auto-properties at the end (Description, IsHidden, ViewportVisibilityDefault,
    /// CanChange) raise no change notification, so a bound control will not see later changes to
    /// them.
    /// </summary>
    public class LayerForWindow : ObservableObject
    {
        /// <summary>
        /// Marks the row as ticked; the window keeps only rows with this flag set when it builds
        /// its result.
        /// </summary>
        private bool _selected;
        private string _name;
        private bool _isOn;
        private bool _isFrozen;
        private bool _isLocked;
        private SolidColorBrush _color;
        private string _colorNameForDisplay;
        private string _colorName;
        private ColorMethod _colorMethod;
        private short _colorIndex;
        private string _lineType;
        private string _lineWeight;
        private bool _isPlottable;
        private string _colorBookName;

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsOn
        {
            get => _isOn;
            set
            {
                _isOn = value;
                OnPropertyChanged(nameof(IsOn));
            }
        }

        public bool IsFrozen
        {
            get => _isFrozen;
            set
            {
                _isFrozen = value;
                OnPropertyChanged(nameof(IsFrozen));
            }
        }

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                _isLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }

        /// <summary>
        /// Brush used to show the color; its RGB is also the fallback the window uses to rebuild a
        /// host color when the row has no ACI index or color book name.
        /// </summary>
        public SolidColorBrush Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        public string ColorNameForDisplay
        {
            get => _colorNameForDisplay;
            set
            {
                if (_colorNameForDisplay == value)
                    return;

                _colorNameForDisplay = value;
                OnPropertyChanged(nameof(ColorNameForDisplay));
            }
        }

        public string ColorName
        {
            get => _colorName;
            set
            {
                if (_colorName == value)
                    return;

                _colorName = value;
                OnPropertyChanged(nameof(ColorName));
            }
        }

        public string ColorBookName
        {
            get => _colorBookName;
            set
            {
                if (_colorBookName == value)
                    return;

                _colorBookName = value;
                OnPropertyChanged(nameof(ColorBookName));
            }
        }

        /// <summary>
        /// Decides how the window reconstructs the color: ByAci uses ColorIndex, and any other
        /// method uses ColorName with ColorBookName or, failing those, the brush's RGB.
        /// </summary>
        public ColorMethod ColorMethod
        {
            get => _colorMethod;
            set
            {
                if (_colorMethod == value)
                    return;

                _colorMethod = value;
                OnPropertyChanged(nameof(ColorMethod));
            }
        }

        public short ColorIndex
        {
            get => _colorIndex;
            set
            {
                if (_colorIndex == value)
                    return;

                _colorIndex = value;
                OnPropertyChanged(nameof(ColorIndex));
            }
        }

        public string LineType
        {
            get => _lineType;
            set
            {
                _lineType = value;
                OnPropertyChanged(nameof(LineType));
            }
        }

        public string LineWeight
        {
            get => _lineWeight;
            set
            {
                _lineWeight = value;
                OnPropertyChanged(nameof(LineWeight));
            }
        }

        public bool IsPlottable
        {
            get => _isPlottable;
            set
            {
                _isPlottable = value;
                OnPropertyChanged(nameof(IsPlottable));
            }
        }

        public string Description { get; set; }

        public bool IsHidden { get; set; }

        public bool ViewportVisibilityDefault { get; set; }

        public bool CanChange { get; set; }
    }

    /// <summary>
    /// Treats two rows as equal when their names match by ordinal, case-sensitive string equality;
    /// a null row or null name hashes to 0.
    /// </summary>
    internal class LayerForWindowComparer : IEqualityComparer<LayerForWindow>
    {
        public bool Equals(LayerForWindow x, LayerForWindow y)
        {
            return x.Name.Equals(y.Name);
        }

        public int GetHashCode(LayerForWindow obj)
        {
            return obj?.Name?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Orders by ordinal character codes, so uppercase sorts before lowercase and digits compare
    /// one character at a time: "Layer 10" comes before "Layer 2" because '1' (49) is less than '2'
    /// (50).
    /// </summary>
    internal class LayerForWindowSortComparer : IComparer<LayerForWindow>
    {
        public int Compare(LayerForWindow x, LayerForWindow y)
        {
            return string.CompareOrdinal(x.Name, y.Name);
        }
    }
}
