/*
 * Runs one picking session for a single kind of element. It hides the configuration window, lets
 * the user pick host or linked elements in Revit through the current filter, and wraps and
 * deduplicates the picks. When a minimum count is required it checks that count, then appends only
 * elements not already held. Every exit path shows the window again. Changes to Elements raise
 * HasElements notifications, so bindings on that flag follow additions and clears.
 */
namespace mprInteriorPlanDimensions.Configurations
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Models.Wrappers;
    using SelectionFilters;
    using View;
    using Autodesk.Revit.UI.Selection;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Provides command of element selection
    /// </summary>
    public class ElementSelectorContext : ObservableObject
    {
        /// <summary>
        /// Mutable only through the Header setter, which notifies on change.
        /// </summary>
        private string _header;
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// SetSelectionFilter must be called before any select command runs. SelectElements uses
        /// the filter without a null check, and any exception from that lands in the catch, which
        /// just shows the window again.
        /// </summary>
        private BaseSelectionFilter _selectionFilter;
        /// <summary>
        /// When true, a pick that yields fewer than two distinct elements is rejected as a whole.
        /// </summary>
        private readonly bool _needSelectMoreThanOne;
        /// <summary>
        /// Hidden during picking so the Revit view can be used, then shown again afterwards.
        /// </summary>
        private readonly ConfigurationWindow _configurationWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementSelectorContext"/> class.
        /// </summary>
        /// <param name="header">Context header</param>
        /// <param name="uiApplication">Связь с API Revit</param>
        /// <param name="needSelectMoreThanOne">Flag that indicates there are at least two elements selected</param>
        /// <param name="configurationWindow">Окно конфигурации</param>
        public ElementSelectorContext(
            string header,
            UIApplication uiApplication,
            bool needSelectMoreThanOne,
            ConfigurationWindow configurationWindow)
        {
            _header = header;
            _uiApplication = uiApplication;
            _needSelectMoreThanOne = needSelectMoreThanOne;
            _configurationWindow = configurationWindow;
            Elements = new ObservableCollection<SelectedElementWrapper>();
            // Any add, remove or clear re-raises HasElements.
            Elements.CollectionChanged +=
                (_, _) => OnPropertyChanged(nameof(HasElements));
        }

        /// <summary>
        /// Element selected
        /// </summary>
        public bool HasElements => Elements.Count > 0;

        /// <summary>
        /// Context header
        /// </summary>
        public string Header
        {
            get => _header;
            set
            {
                // An unchanged value raises no notification.
                if (_header == value)
                    return;

                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        /// <summary>
        /// Selected elements
        /// </summary>
        public ObservableCollection<SelectedElementWrapper> Elements { get; }

        /// <summary>
        /// Command for selection command from current document
        /// </summary>
        public ICommand SelectFromCurrentDocumentCommand
        {
            get
            {
                // Each access creates a new command. Both selection commands share SelectElements
                // and differ only in the linked flag.
                return new RelayCommand(() => SelectElements(false));
            }
        }

        /// <summary>
        /// Command for selection command from linked document
        /// </summary>
        public ICommand SelectFromLinkedDocumentCommand
        {
            get
            {
                return new RelayCommand(() => SelectElements(true));
            }
        }

        /// <summary>
        /// Clear selected elements
        /// </summary>
        public ICommand ClearCommand => new RelayCommand(Elements.Clear);

        /// <summary>
        /// Set selection filter
        /// </summary>
        public void SetSelectionFilter(BaseSelectionFilter selectionFilter)
        {
            // The filter is replaced, not combined, and its allow-linked setting is reset on every
            // pick.
            _selectionFilter = selectionFilter;
        }

        private void SelectElements(bool useLinkedElements)
        {
            // The window is hidden before picking, so the user can click in the Revit view.
            _configurationWindow.Hide();

            try
            {
                var selection = _uiApplication.ActiveUIDocument.Selection;
                // The filter is switched to the mode matching the ObjectType passed to PickObjects
                // just below.
                _selectionFilter.SetAllowLinkedElements(useLinkedElements);
                var hStyles = selection.PickObjects(
                    useLinkedElements ? ObjectType.LinkedElement : ObjectType.Element,
                    _selectionFilter,
                    Language.GetItem("msg2"));

                // An empty pick returns without changing Elements.
                if (hStyles == null || hStyles.Count < 1)
                {
                    _configurationWindow.Show();
                    return;
                }

                // Distinct uses SelectedElementWrapper's Equals and GetHashCode, so several
                // references to the same element in the same document collapse into one wrapper.
                var wrappedElements = hStyles
                                      .Select(r => new SelectedElementWrapper(_uiApplication.ActiveUIDocument.Document, r))
                                      .Distinct()
                                      .ToList();
                // For example, three picked references that all resolve to one wall give a count
                // of 1. The pick is rejected with a message, and Elements stays as it was.
                if (_needSelectMoreThanOne && wrappedElements.Count <= 1)
                {
                    MessageBox.Show(Language.GetItem("err4"), MessageBoxIcon.Alert);
                    _configurationWindow.Show();
                    return;
                }

                // New picks are appended to earlier ones rather than replacing them. Contains uses
                // the same equality, so re-picked elements are skipped.
                foreach (var wrappedElement in wrappedElements)
                {
                    if (!Elements.Contains(wrappedElement))
                        Elements.Add(wrappedElement);
                }
            }
            catch (System.Exception)
            {
                // Any exception ends the session with the window shown again and Elements
                // unchanged for that pick. This includes the one PickObjects raises when the user
                // cancels.
                _configurationWindow.Show();
                return;
            }

            // Reached only on the success path. Each earlier exit shows the window itself.
            _configurationWindow.Show();
        }
    }
}
