/*
 * Lays out and shows or hides the four named parts of a filter control (Types, AndOr,
 * AndOrReadOnly, Attributes), and defines two data types used with it. A change to Orientation or
 * Scope clears and rebuilds the grid's rows and columns, places each part in a cell, and then sets
 * which parts are visible. A change to IsWrappingText switches wrapping on two text blocks.
 * RengaEntityType is an observable, cloneable item keyed by a GUID, and its display name is
 * recomputed whenever that id changes. Equality and hashing for it use only the id.
 * SelectedAttributeInfo is an immutable pair of a name and an attribute type.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlus.Enums;
using ModPlusAPI.Windows.Helpers;

namespace ModPlus.Controls
{
    using ModPlusAPI;
    
    /// <summary>
    /// Логика взаимодействия для ModelObjectFilterControl.xaml
    /// </summary>
    public partial class ModelObjectFilterControl
    {
        /// <summary>
        /// Defaults to Horizontal. WPF runs the callback only when the value really changes, so
        /// while both Orientation and Scope keep their defaults the layout comes from the XAML
        /// alone.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(EntityFilterControlOrientation), typeof(ModelObjectFilterControl),
            new PropertyMetadata(EntityFilterControlOrientation.Horizontal, Orientation_PropertyChangedCallback));

        /// <summary>
        /// Defaults to CategoriesAndParameters, and a change runs the same layout routine as
        /// Orientation.
        /// </summary>
        public static readonly DependencyProperty ScopeProperty = DependencyProperty.Register(
            nameof(Scope), typeof(EntityFilterControlScope), typeof(ModelObjectFilterControl),
            new PropertyMetadata(EntityFilterControlScope.CategoriesAndParameters, Scope_PropertyChangedCallback));

        /// <summary>
        /// Has no change callback, and nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsFloatingHintProperty = DependencyProperty.Register(
            nameof(IsFloatingHint), typeof(bool), typeof(ModelObjectFilterControl), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true. As with Orientation, the callback runs only on a real change, so the
        /// starting wrapping comes from the XAML.
        /// </summary>
        public static readonly DependencyProperty IsWrappingTextProperty = DependencyProperty.Register(
            nameof(IsWrappingText), typeof(bool), typeof(ModelObjectFilterControl),
            new PropertyMetadata(true, IsWrappingText_PropertyChangedCallback));

        /// <summary>
        /// Has no callback and is read only inside ChangePositionAndVisibility. Changing it alone
        /// does not swap AndOr and AndOrReadOnly until Orientation or Scope next changes.
        /// </summary>
        public static readonly DependencyProperty IsEnabledAndOrSelectionProperty = DependencyProperty.Register(
            nameof(IsEnabledAndOrSelection), typeof(bool), typeof(ModelObjectFilterControl), new PropertyMetadata(true));

        /// <summary>
        /// Has no change callback, and nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(ModelObjectFilterControl), new PropertyMetadata(false));

        public ModelObjectFilterControl()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the resource dictionary loaded from the XAML
            // exists to be restyled.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            
            // Registers language providers twice, once with the default name and once for the
            // "LangCommon" dictionary.
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        public EntityFilterControlOrientation Orientation
        {
            get => (EntityFilterControlOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public EntityFilterControlScope Scope
        {
            get => (EntityFilterControlScope)GetValue(ScopeProperty);
            set => SetValue(ScopeProperty, value);
        }

        public bool IsFloatingHint
        {
            get => (bool)GetValue(IsFloatingHintProperty);
            set => SetValue(IsFloatingHintProperty, value);
        }

        public bool IsWrappingText
        {
            get => (bool)GetValue(IsWrappingTextProperty);
            set => SetValue(IsWrappingTextProperty, value);
        }

        public bool IsEnabledAndOrSelection
        {
            get => (bool)GetValue(IsEnabledAndOrSelectionProperty);
            set => SetValue(IsEnabledAndOrSelectionProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Both callbacks hand off to one routine because the layout depends on the current values
        /// of both properties.
        /// </summary>
        private static void Orientation_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModelObjectFilterControl c)
            {
                ChangePositionAndVisibility(c);
            }
        }

        private static void Scope_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModelObjectFilterControl c)
            {
                ChangePositionAndVisibility(c);
            }
        }

        /// <summary>
        /// Builds the grid from the current Orientation and Scope, then sets visibility from Scope.
        /// For example, Horizontal with CategoriesAndParameters gives three columns (star, auto,
        /// star): Types on the left, the and/or selector in the middle and Attributes on the right.
        /// </summary>
        private static void ChangePositionAndVisibility(ModelObjectFilterControl c)
        {
            if (c.Orientation == EntityFilterControlOrientation.Horizontal)
            {
                // Rows and columns are cleared before any are added, so repeated calls do not pile
                // up extra definitions.
                c.Grid.RowDefinitions.Clear();
                c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                c.Grid.ColumnDefinitions.Clear();
                if (c.Scope == EntityFilterControlScope.CategoriesAndParameters)
                {
                    c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    Grid.SetColumn(c.Types, 0);
                    Grid.SetRow(c.Types, 0);

                    Grid.SetColumn(c.AndOr, 1);
                    Grid.SetRow(c.AndOr, 0);

                    // AndOr and AndOrReadOnly share a cell, and the visibility step below shows at
                    // most one of them.
                    Grid.SetColumn(c.AndOrReadOnly, 1);
                    Grid.SetRow(c.AndOrReadOnly, 0);

                    Grid.SetColumn(c.Attributes, 2);
                    Grid.SetRow(c.Attributes, 0);
                }
                else
                {
                    // Uses one column and puts all four parts in cell (0,0). This works because,
                    // for any scope but CategoriesAndParameters, the visibility step leaves only
                    // Types or only Attributes shown.
                    c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    Grid.SetColumn(c.Types, 0);
                    Grid.SetRow(c.Types, 0);

                    Grid.SetColumn(c.AndOr, 0);
                    Grid.SetRow(c.AndOr, 0);

                    Grid.SetColumn(c.AndOrReadOnly, 0);
                    Grid.SetRow(c.AndOrReadOnly, 0);

                    Grid.SetColumn(c.Attributes, 0);
                    Grid.SetRow(c.Attributes, 0);
                }
            }
            else
            {
                // Vertical layout always has one star-width column, and only the number of Auto
                // rows depends on Scope.
                c.Grid.RowDefinitions.Clear();
                c.Grid.ColumnDefinitions.Clear();
                c.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                if (c.Scope == EntityFilterControlScope.CategoriesAndParameters)
                {
                    // Stacks the parts in three rows: Types in row 0, the and/or selector in row 1
                    // and Attributes in row 2.
                    c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    Grid.SetColumn(c.Types, 0);
                    Grid.SetRow(c.Types, 0);

                    Grid.SetColumn(c.AndOr, 0);
                    Grid.SetRow(c.AndOr, 1);

                    Grid.SetColumn(c.AndOrReadOnly, 0);
                    Grid.SetRow(c.AndOrReadOnly, 1);

                    Grid.SetColumn(c.Attributes, 0);
                    Grid.SetRow(c.Attributes, 2);
                }
                else
                {
                    // Uses one row, with all parts overlapping in cell (0,0), just as in the
                    // single-column horizontal case.
                    c.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    Grid.SetColumn(c.Types, 0);
                    Grid.SetRow(c.Types, 0);

                    Grid.SetColumn(c.AndOr, 0);
                    Grid.SetRow(c.AndOr, 0);

                    Grid.SetColumn(c.AndOrReadOnly, 0);
                    Grid.SetRow(c.AndOrReadOnly, 0);

                    Grid.SetColumn(c.Attributes, 0);
                    Grid.SetRow(c.Attributes, 0);
                }
            }

            if (c.Scope == EntityFilterControlScope.CategoriesAndParameters)
            {
                c.Types.Visibility = Visibility.Visible;
                c.Attributes.Visibility = Visibility.Visible;
                // When the and/or choice is enabled, the editable AndOr is shown and AndOrReadOnly
                // is hidden. When it is disabled, the reverse holds.
                c.AndOr.Visibility = c.IsEnabledAndOrSelection ? Visibility.Visible : Visibility.Collapsed;
                c.AndOrReadOnly.Visibility = c.IsEnabledAndOrSelection ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (c.Scope == EntityFilterControlScope.Categories)
            {
                c.Types.Visibility = Visibility.Visible;
                c.Attributes.Visibility = Visibility.Collapsed;
                c.AndOr.Visibility = Visibility.Collapsed;
                c.AndOrReadOnly.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Any Scope value other than the two named above lands here and shows only
                // Attributes.
                c.Types.Visibility = Visibility.Collapsed;
                c.Attributes.Visibility = Visibility.Visible;
                c.AndOr.Visibility = Visibility.Collapsed;
                c.AndOrReadOnly.Visibility = Visibility.Collapsed;
            }
        }

        private static void IsWrappingText_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModelObjectFilterControl c)
            {
                // Both text blocks always get the same wrapping mode.
                if (c.IsWrappingText)
                {
                    c.TbTypes.TextWrapping = TextWrapping.Wrap;
                    c.TbAttributes.TextWrapping = TextWrapping.Wrap;
                }
                else
                {
                    c.TbTypes.TextWrapping = TextWrapping.NoWrap;
                    c.TbAttributes.TextWrapping = TextWrapping.NoWrap;
                }
            }
        }
    }

    /// <summary>
    /// Change-notifying item identified by TypeId. DisplayName is derived from the id, plus an
    /// optional property name.
    /// </summary>
    public class RengaEntityType : ModPlusAPI.Mvvm.ObservableObject,
        ModPlusAPI.Abstractions.ICloneable<RengaEntityType>,
        System.IEquatable<RengaEntityType>
    {
        /// <summary>
        /// Set only by the two-argument constructor. When it is null or empty, DisplayName is built
        /// from the type id alone.
        /// </summary>
        private readonly string _propertyName;
        private bool _isSelected;
        private System.Guid _typeId;

        /// <summary>
        /// New items start visible and unselected.
        /// </summary>
        private bool _isVisible = true;

        public RengaEntityType()
        {
        }

        public RengaEntityType(System.Guid typeId)
        {
            // Assigns through the property rather than the field, so DisplayName is computed. With
            // the parameterless constructor DisplayName stays null until a different id is
            // assigned, because the setter returns early on an unchanged value.
            TypeId = typeId;
        }

        public RengaEntityType(System.Guid typeId, string propertyName)
        {
            _propertyName = propertyName;
            TypeId = typeId;
        }
        
        /// <summary>
        /// Kept out of XML serialization, so selection and visibility are not saved with the id.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Raises PropertyChanged only when the value really changes.
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }
        
        public System.Guid TypeId
        {
            get => _typeId;
            set
            {
                if (_typeId == value) return;
                _typeId = value;
                OnPropertyChanged();
                // DisplayName is recomputed after the TypeId notification, and its own
                // auto-property setter raises no notification.
                DisplayName = string.IsNullOrEmpty(_propertyName)
                    ? Helpers.Localization.RengaObjectType(value)
                    : Helpers.Localization.RengaObjectType(value, _propertyName);
            }
        }
        
        [System.Xml.Serialization.XmlIgnore]
        public string DisplayName { get; private set; }

        /// <summary>
        /// Copies selection and visibility straight into the fields, so no notifications fire. The
        /// readonly property name is not copied, so the clone's DisplayName comes from the
        /// one-argument localization call.
        /// </summary>
        public RengaEntityType Clone() =>
            new RengaEntityType
            {
                _isSelected = IsSelected,
                _isVisible = IsVisible,
                TypeId = TypeId
            };

        /// <summary>
        /// Only the id counts: two items with the same TypeId are equal even if their selection,
        /// visibility or display name differ.
        /// </summary>
        public bool Equals(RengaEntityType other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return _typeId.Equals(other._typeId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required, so an instance of a derived type never
            // equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((RengaEntityType)obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing only the id. Changing TypeId changes the hash, so an item
            // should not be re-keyed while it sits in a hashed collection.
            return _typeId.GetHashCode();
        }

        public override string ToString()
        {
            // Returns null for an item whose display name was never computed.
            return DisplayName;
        }
    }

    /// <summary>
    /// Immutable pair set once in the constructor.
    /// </summary>
    public class SelectedAttributeInfo
    {
        public SelectedAttributeInfo(string name, AttributeType attributeType)
        {
            Name = name;
            AttributeType = attributeType;
        }

        public string Name { get; }
        
        public AttributeType AttributeType { get; }
    }
}
