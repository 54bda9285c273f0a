/*
 * Wraps one Revit warning for the list. The constructor reads its text and definition id once and
 * builds an observable list of element wrappers from the warning's failing and additional element
 * ids. Each wrapper gets a back-reference to this warning, so removing an element drops it from
 * Elements. IsVisible is set from outside by the filter and raises a change only when the value
 * really changes.
 */
namespace mprWarningViewer.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Предупреждение модели: текст, вид и элементы (проблемные, затем дополнительные)
    /// </summary>
    public class FailureMessageWrapper : ObservableObject
    {
        private bool _isVisible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="FailureMessageWrapper"/> class.
        /// </summary>
        /// <param name="failureMessage">Предупреждение</param>
        /// <param name="document">Документ</param>
        public FailureMessageWrapper(FailureMessage failureMessage, Document document)
        {
            Description = failureMessage.GetDescriptionText();
            FailureDefinitionId = failureMessage.GetFailureDefinitionId();
            // Concat then Distinct lists each id once, failing ones first: an element that is both
            // failing and additional appears only once. GetElement yields null for ids the
            // document no longer holds, and the Where drops those before wrapping.
            Elements = new ObservableCollection<FailingElementWrapper>(failureMessage.GetFailingElements()
                .Concat(failureMessage.GetAdditionalElements())
                .Distinct()
                .Select(document.GetElement)
                .Where(e => e != null)
                .Select(e => new FailingElementWrapper(e, this)));
        }

        /// <summary>Текст предупреждения</summary>
        public string Description { get; }

        /// <summary>Вид предупреждения</summary>
        public FailureDefinitionId FailureDefinitionId { get; }

        /// <summary>Элементы</summary>
        public ObservableCollection<FailingElementWrapper> Elements { get; }

        /// <summary>Показывается (проходит фильтр)</summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // An unchanged value returns early, so the list gets no extra change notification.
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
