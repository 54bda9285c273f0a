/*
 * Extends the shared settings with the Revit elements chosen for numbering in a view, the
 * parameter lists, the filter, the location order and the selection type. Elements are kept both
 * as objects for binding and as ElementIds with their owning Document, so RefreshElements can
 * rebuild the list from ids against the current document. The configuration listens to its own
 * PropertyChanged, and when SelectionType changes it drops the selected elements and all parameter
 * choices.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using mprNumbering.Enums;
using RenbeRia.Utils;

namespace mprNumbering.Models
{
    /// <summary>
    /// Конфигурация Нумерации в виде
    /// </summary>
    public class InViewConfiguration : BaseConfiguration
    {
        /// <summary>
        /// The document the stored elements came from; it is null when no elements are held.
        /// </summary>
        private Document _elementsDocument;
        /// <summary>
        /// Ids kept in step with Elements; they are the source used when elements are reloaded.
        /// </summary>
        private readonly List<ElementId> _elementIds = new List<ElementId>();
        private ElementApplyFilter _elementApplyFilter;
        private LocationOrder _locationOrder;
        private ElementsSelectionType _selectionType;

        public InViewConfiguration()
        {
            Parameters = new ObservableCollection<ExtParameter>();
            PrefixSuffixParameters = new ObservableCollection<ExtParameter>();
            GroupParameters = new ObservableCollection<ExtParameter>();
            ElementApplyFilter = new ElementApplyFilter();
            Elements = new ObservableCollection<Element>();
            PropertyChanged += OnPropertyChanged;
        }

        [XmlIgnore]
        public ObservableCollection<Element> Elements { get; }

        [XmlIgnore]
        public ObservableCollection<ExtParameter> Parameters { get; }

        [XmlIgnore]
        public ObservableCollection<ExtParameter> PrefixSuffixParameters { get; }

        [XmlIgnore]
        public ObservableCollection<ExtParameter> GroupParameters { get; }

        public ElementApplyFilter ElementApplyFilter
        {
            get => _elementApplyFilter;
            set
            {
                if (_elementApplyFilter == value) return;
                _elementApplyFilter = value;
                OnPropertyChanged();
            }
        }

        public LocationOrder LocationOrder
        {
            get => _locationOrder;
            set
            {
                if (_locationOrder == value) return;
                _locationOrder = value;
                OnPropertyChanged();
            }
        }

        public ElementsSelectionType SelectionType
        {
            get => _selectionType;
            set
            {
                if (_selectionType == value) return;
                _selectionType = value;
                OnPropertyChanged();
            }
        }

        public void SetElements(IEnumerable<Element> elements)
        {
            // Previous elements, ids and document are discarded first, so the call replaces the
            // set rather than appending to it.
            ClearElements();
            foreach (var element in elements)
            {
                Elements.Add(element);
                _elementIds.Add(element.Id);
                // Only the first element's Document is recorded.
                if(_elementsDocument is null)
                    _elementsDocument = element.Document;
            }
        }

        public void ClearElements()
        {
            Elements.Clear();
            _elementIds.Clear();
            _elementsDocument = null;
        }

        public void RefreshElements(Document document)
        {
            // A missing or invalid document, or a document other than the one the elements came
            // from, clears everything.
            if (document is null || _elementsDocument is null || !_elementsDocument.IsValidObject || !_elementsDocument.Equals(document))
            {
                ClearElements();
            }
            else
            {
                // Iterating backwards lets RemoveAt drop ids whose elements no longer exist
                // without shifting the entries not yet checked.
                for (int i = _elementIds.Count - 1; i >= 0; i--)
                {
                    var element = document.GetElement(_elementIds[i]);
                    if (element is null || !element.IsValidObject)
                        _elementIds.RemoveAt(i);
                }

                // Elements is rebuilt from the surviving ids, so it holds the element objects
                // fetched from the given document.
                Elements.Clear();
                foreach (var id in _elementIds)
                {
                    Elements.Add(document.GetElement(id));
                }
            }
        }

        public void ClearParameters()
        {
            // The parameter slots are nulled before the lists are emptied. Their name strings
            // survive, because the setters copy names only for non-null values.
            Parameter = null;
            ParameterForPrefix = null;
            ParameterForSuffix = null;
            ParameterForGrouping = null;
            Parameters.Clear();
            PrefixSuffixParameters.Clear();
            GroupParameters.Clear();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new selection type invalidates the current element set and the parameters gathered
            // for it.
            if(e.PropertyName == nameof(SelectionType))
            {
                ClearElements();
                ClearParameters();
            }
        }
    }
}
