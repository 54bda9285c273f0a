/*
 * Leaf tree node for a single Revit element, carrying its check state and its highlight in the
 * active view. The constructor snapshots the element's current graphic overrides in the active
 * view. Colorize applies the configured line and surface colors, and DeColorize writes the
 * snapshot back, each inside its own transaction. Configuration changes refresh
 * IsColorizeAvailable, check changes are reported to a parent CategoryWrapper, and HideMe and
 * ShowMe work the same way as for categories.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using mprTagless.Interfaces;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

namespace mprTagless.Models
{
    /// <summary>
    /// Отказвязанный элемент
    /// </summary>
    public class TaglessElementWrapper : ObservableObject, ITreeViewItem
    {
        /// <summary>
        /// This snapshot is taken once, from the view that is active during construction. It is
        /// what DeColorize restores.
        /// </summary>
        private readonly OverrideGraphicSettings _originOgs;
        private readonly Autodesk.Revit.UI.UIDocument _uiDocument;
        private readonly Configuration _configuration;
        private bool _isChecked;
        private bool _isColorizeAvailable;

        public TaglessElementWrapper(Element element, Configuration configuration)
        {
            Element = element;
            _configuration = configuration;
            Category = Element.Category;
            _uiDocument = ModPlus.UiApplication.ActiveUIDocument;
            _configuration.PropertyChanged
                += ConfigurationOnPropertyChanged;
            // This must run before any colorizing, so the stored overrides are the element's
            // original ones.
            _originOgs = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.GetElementOverrides(Element.Id);
        }

        public Category Category { get; }

        public Element Element { get; }

        public ElementId Id => Element.Id;

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                // A null value, as a parent in the indeterminate state may send, flips the current
                // value. For example, false becomes true.
                if (!value.HasValue)
                    _isChecked = !_isChecked;
                else
                    _isChecked = value.Value;
                OnPropertyChanged(nameof(IsChecked));

                // The parent category is told to raise IsChecked so its aggregate is recomputed
                // from all children.
                if (ParentItem is CategoryWrapper wrapper)
                {
                    wrapper.OnProperty(nameof(IsChecked));
                }
            }
        }

        public bool IsColorizeAvailable
        {
            get
            {
                // Spatial elements such as rooms, areas and spaces are never offered for
                // colorizing. Otherwise at least one colorize option must be on and the active
                // view must allow graphic overrides, and this is evaluated on each read.
                var isAvailable = Element is not SpatialElement;
                _isColorizeAvailable = (_configuration.ColorizeLine || _configuration.ColorizeSurface)
                                       && _uiDocument.ActiveGraphicalView.AreGraphicsOverridesAllowed() && isAvailable;
                return _isColorizeAvailable;
            }
        }

        public bool IsColorized { get; set; }
        /// <summary>
        /// This gives for example "Walls: Basic Wall", and it is the key used for ordinal sorting
        /// in ShowMe.
        /// </summary>
        public string Name => Element.Category.Name + @": " + Element.Name;
        public IExpandable ParentItem { get; set; }
        public bool IsValidObject => Element.IsValidObject;

        public void DeColorize()
        {
            // The overrides snapshotted at construction are written back to the active view within
            // a transaction.
            using (var t = new Transaction(Element.Document, Language.GetItem("t2")))
            {
                t.Start();
                ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView.SetElementOverrides(Element.Id, _originOgs);
                t.Commit();
            }

            IsColorized = false;
        }

        public void HideMe()
        {
            ParentItem?.DisplayItems.Remove(this);
        }

        public void ShowMe()
        {
            if (ParentItem == null)
                return;
            if (ParentItem.AllItems.Contains(this))
            {
                if (!ParentItem.DisplayItems.Contains(this))
                {
                    var items = new List<ITreeViewItem>();
                    items.AddRange(ParentItem.DisplayItems);
                    items.Add(this);
                    ParentItem.DisplayItems.Clear();
                    foreach (var item in items.OrderBy(i => i.Name, new OrdinalStringComparer()))
                    {
                        ParentItem.DisplayItems.Add(item);
                        ParentItem.ShowMe();
                    }
                }
                else
                {
                    ParentItem.ShowMe();
                }
            }
        }

        public void ToggleColorize()
        {
            // The branch depends on the IsColorized flag kept by this wrapper, not on the view's
            // actual overrides.
            if (!IsColorized)
            {
                Colorize();
            }
            else
            {
                DeColorize();
            }

            // The notification is raised after either branch, so the parent category's handler
            // re-raises its own IsColorized.
            OnPropertyChanged(nameof(IsColorized));
        }

        private void Colorize()
        {
            var colorizeLine = _configuration.ColorizeLine;
            var colorizeSurface = _configuration.ColorizeSurface;
            // With both options off, nothing is changed and IsColorized stays as it was.
            if (!colorizeLine && !colorizeSurface)
                return;

            using (var t = new Transaction(Element.Document, Language.GetItem("t2")))
            {
                t.Start();
                // The line color goes to the projection zone and the surface color to the surface
                // zone. Both are committed together in one transaction.
                if (colorizeLine)
                {
                    Element.Colorize(
                        _uiDocument.ActiveGraphicalView,
                        ColorizeZone.Projection,
                        _configuration.ColorLine.ToRevitColor());
                }

                if (colorizeSurface)
                {
                    Element.Colorize(
                        _uiDocument.ActiveGraphicalView,
                        ColorizeZone.Surface,
                        _configuration.ColorSurface.ToRevitColor());
                }

                t.Commit();
            }

            IsColorized = true;
        }
        
        private void ConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two colorize switches affect availability, so other configuration changes
            // are ignored here.
            if (e.PropertyName is nameof(Configuration.ColorizeLine) or nameof(Configuration.ColorizeSurface))
            {
                OnPropertyChanged(nameof(IsColorizeAvailable));
            }
        }
    }
}
