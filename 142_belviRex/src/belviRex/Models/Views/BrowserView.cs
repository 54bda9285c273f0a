/*
 * Wraps a single Revit view as a leaf of the browser tree, copying its title and id at
 * construction. Its selection and visibility flags raise PropertyChanged, so the parent group can
 * recount its three-state selection and its visibility.
 */
namespace belviRex.Models.Views
{
    using Autodesk.Revit.DB;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// View
    /// </summary>
    public class BrowserView : ObservableObject, IBrowserItem
    {
        private bool _isSelected;
        private bool _isVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserView"/> class.
        /// </summary>
        /// <param name="view">Вид</param>
        /// <param name="parentGroup">Группа</param>
        public BrowserView(View view, BrowserGroup? parentGroup)
        {
            _isVisible = true;
            View = view;
            ParentGroup = parentGroup;
            // Name is a snapshot of the view title taken at construction; it is not refreshed
            // later.
            Name = view.Title;
            Id = view.Id;
        }

        /// <summary>
        /// Вид
        /// </summary>
        public View View { get; }

        /// <inheritdoc />
        public BrowserGroup? ParentGroup { get; }

        /// <inheritdoc />
        public string Name { get; }

        /// <summary>
        /// Идентификатор вида
        /// </summary>
        public ElementId Id { get; }

        /// <inheritdoc />
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Raised on every set, even with an unchanged value, so the parent group recounts
                // each time.
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <inheritdoc />
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Unchanged values return early, so parent groups are not asked to re-evaluate
                // visibility needlessly.
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
        
        /// <inheritdoc />
        public void ExpandParents()
        {
            var parent = ParentGroup;
            // Climbs from the direct parent to the root, expanding each group so this view can be
            // seen in the tree.
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = parent.ParentGroup;
            }
        }
    }
}
