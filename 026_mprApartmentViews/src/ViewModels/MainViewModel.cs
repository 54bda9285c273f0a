/*
 * Groups the rooms of the active Revit document into apartments by a chosen room parameter, shows
 * them in a grid that can be filtered by level, and passes the selected ones to a creation service
 * that builds one view per apartment. When configurations load, FillCurrentDocumentData reads the
 * active document: it restores cached apartments, room parameter names and view templates.
 * FindApartments then rebuilds the list and CreateViews sends the selected rows to the service.
 * Per-document data is kept in _dataCache, keyed by the document's hash code, and is swapped when
 * Revit activates a view of another document. The _areViewsUpToDate flag enables the execute
 * command again after a search, a selection change or a template change. Handlers attached to
 * Revit events in the constructor are detached in OnClosed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using mprApartmentViews.Enums;
using mprApartmentViews.Factories;
using mprApartmentViews.Models;
using mprApartmentViews.Services;
using Document = Autodesk.Revit.DB.Document;
using Level = Autodesk.Revit.DB.Level;

namespace mprApartmentViews.ViewModels
{
    /// <summary>
    /// The main view model for the plugin.
    /// </summary>
    public class MainViewModel : ConfigurationsContext<Configuration>
    {
        /// <summary>
        /// Per-document store keyed by document hash code. It holds room parameter names, view
        /// template items and apartment lists; entries are dropped when a document closes or its
        /// cached rooms become invalid.
        /// </summary>
        private readonly DataCache _dataCache = new();
        private readonly ApartmentViewCreationService _apartmentViewCreationService = new();
        /// <summary>
        /// Localized fallback mask, used for a newly created configuration and whenever the current
        /// configuration's mask is blank.
        /// </summary>
        private readonly string _defaultViewNameMask = Language.GetItem("t27");
        private List<CategoryParameterNamesItem> _roomCategoryParameterNamesItems;
        private ViewTemplateItem _selectedViewTemplate;
        private List<string> _roomParametersNames;
        private string _viewNameSelectedRoomParameter;
        private bool _isPopupAddParameterOpen;
        /// <summary>
        /// Hash code of the document whose data is shown. It stays zero until the first fill, and
        /// SaveApartmentsToCache skips saving while it is zero.
        /// </summary>
        private int _currentDocumentHash;
        /// <summary>
        /// The configuration whose PropertyChanged is subscribed. It is kept so the handler can be
        /// detached when Configuration is replaced or the window closes.
        /// </summary>
        private Configuration _observedConfiguration;
        /// <summary>
        /// True while the header checkbox setter changes many rows, so that
        /// ApartmentOnPropertyChanged does not raise AreAllApartmentsSelected once per row.
        /// </summary>
        private bool _isUpdatingAllApartmentsSelection;
        /// <summary>
        /// Set after CreateViews finishes and stored in cache entries. While true, CanCreateViews
        /// returns false; a search, a selection change, a template change or a restore without a
        /// cache entry sets it back to false.
        /// </summary>
        private bool _areViewsUpToDate;
        private ObservableCollection<ViewTemplateItem> _viewTemplates;
        private bool _isFamilyDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel()
            : base(ModPlusConnector.Instance, Command.Window, false, true)
        {
            // The collections are created first because the filter context, the collection view
            // and the subscriptions below all reference them.
            Apartments = new();
            RoomCategoryParameterNamesItems = new();
            RoomParametersNames = new();
            ViewTemplates = new();

            // Reload document data when the active document changes
            ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;

            // Clean cache when document is closed
            ModPlus.UiApplication.Application.DocumentClosing += ApplicationOnDocumentClosing;

            // Listens to this object's own notifications so it can react when the base class
            // replaces Configuration.
            PropertyChanged += ViewModelOnPropertyChanged;

            // Level header filter built over Apartments with each apartment's level name as the
            // key. Its FilterChanged event refreshes the grid view.
            LevelNameFilterContext = new HeaderFilterContext(
                Apartments,
                Language.GetCommonItem("level"),
                apartment => apartment.LevelName);
            LevelNameFilterContext.FilterChanged += OnHeaderFilterChanged;

            // The grid binds to this view, not to Apartments directly, so rows hidden by the level
            // filter are left out of display and out of the header checkbox logic.
            ListCollectionView apartmentsView = new(Apartments)
            {
                Filter = FilterApartment
            };
            ApartmentsView = apartmentsView;

            Apartments.CollectionChanged += ApartmentsOnCollectionChanged;

            // Trial info
            var daysLeft = 0;
            // If the function is bought, both messages stay false and the day count stays zero.
            // Otherwise an active test period shows the trial message with its days left, and an
            // expired one shows the no-license message.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether trial version is visible
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Gets a value indicating whether no license message is visible
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>
        /// Gets trial period days left
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Gets or sets room category parameters.
        /// </summary>
        public List<CategoryParameterNamesItem> RoomCategoryParameterNamesItems
        {
            get => _roomCategoryParameterNamesItems;
            set
            {
                // Equals on lists compares references, so assigning the same list instance raises
                // no notification.
                if (Equals(value, _roomCategoryParameterNamesItems))
                    return;
                _roomCategoryParameterNamesItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the apartments found in the current document.
        /// </summary>
        public ObservableCollection<Apartment> Apartments { get; }

        /// <summary>
        /// Gets filtered collection of apartments.
        /// </summary>
        public ListCollectionView ApartmentsView { get; }

        /// <summary>
        /// Represents filter context for levels header (used to cutomize DataGrid header for filtering)
        /// </summary>
        public HeaderFilterContext LevelNameFilterContext { get; }

        /// <summary>
        /// Gets or sets a value indicating whether all found apartments are selected.
        /// </summary>
        public bool? AreAllApartmentsSelected
        {
            // Three-state value computed from visible rows only. It is false when no row is
            // visible or none is selected, true when all are selected, and null otherwise; for
            // example, 5 visible rows with 2 selected gives null.
            get
            {
                List<Apartment> visibleApartments = GetVisibleApartments();
                if (visibleApartments.Count == 0)
                    return false;

                int selectedCount = visibleApartments.Count(apartment => apartment.IsSelected);

                if (selectedCount == 0)
                    return false;

                return selectedCount == visibleApartments.Count
                    ? true
                    : null;
            }
            set
            {
                // Only an explicit true selects rows. A null coming from an indeterminate checkbox
                // is treated as false, so clicking a partly checked header clears the visible
                // rows.
                bool selected = value == true;
                // Per-row notifications are suppressed during the loop and one notification is
                // raised at the end. The finally block clears the flag even if a row setter
                // throws, and rows hidden by the filter keep their selection.
                _isUpdatingAllApartmentsSelection = true;
                try
                {
                    foreach (Apartment apartment in GetVisibleApartments())
                    {
                        apartment.IsSelected = selected;
                    }
                }
                finally
                {
                    _isUpdatingAllApartmentsSelection = false;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets available view templates in the current document.
        /// </summary>
        public ObservableCollection<ViewTemplateItem> ViewTemplates
        {
            get => _viewTemplates;
            set
            {
                if (Equals(value, _viewTemplates))
                    return;
                _viewTemplates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets available room parameter names.
        /// </summary>
        public List<string> RoomParametersNames
        {
            get => _roomParametersNames;
            set
            {
                if (Equals(value, _roomParametersNames))
                    return;
                _roomParametersNames = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets selected parameter name.
        /// </summary>
        public string ViewNameSelectedRoomParameter
        {
            get => _viewNameSelectedRoomParameter;
            set
            {
                if (_viewNameSelectedRoomParameter == value)
                    return;
                _viewNameSelectedRoomParameter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether popup add parameter is open
        /// </summary>
        public bool IsPopupAddParameterOpen
        {
            get => _isPopupAddParameterOpen;
            set
            {
                if (_isPopupAddParameterOpen == value)
                    return;
                _isPopupAddParameterOpen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets selected view template.
        /// </summary>
        public ViewTemplateItem SelectedViewTemplate
        {
            get => _selectedViewTemplate;
            set
            {
                // Reference comparison, so a different item with the same name still counts as a
                // change.
                if (ReferenceEquals(_selectedViewTemplate, value))
                    return;

                _selectedViewTemplate = value;
                // The chosen template's name is written into the configuration so
                // RestoreSelectedViewTemplate can find it again later. Clearing the selection
                // stores an empty string.
                if (Configuration is not null)
                    Configuration.ViewTemplateName = _selectedViewTemplate?.Name ?? string.Empty;

                // A different template means views made earlier no longer match, so creation is
                // enabled again.
                _areViewsUpToDate = false;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsViewTemplateValid));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether current document breaks project requirements (e.g. when family document is opened).
        /// </summary>
        public bool IsFamilyDocument
        {
            get => _isFamilyDocument;
            set
            {
                if (value == _isFamilyDocument) return;
                _isFamilyDocument = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether configuration is loaded.
        /// </summary>
        public bool HasConfiguration => Configuration is not null;

        /// <summary>
        /// Gets a value indicating whether selected view template is available.
        /// </summary>
        public bool IsViewTemplateValid => SelectedViewTemplate?.IsValid ?? true;

        /// <summary>
        /// Gets a value indicating whether current view name mask is valid.
        /// </summary>
        public bool IsViewNameMaskValid => ApartmentViewCreationService.IsViewNameMaskValid(Configuration?.ViewNameMask);

        /// <summary>
        /// Gets a value indicating whether apartment table contains errors.
        /// </summary>
        public bool HasApartmentErrors => Apartments.Any(apartment => !string.IsNullOrEmpty(apartment.Error));

        /// <summary>
        /// Gets a command to search apartments.
        /// </summary>
        public ICommand FindApartmentsCommand =>
            new RelayCommand(() => SafeExecute.Execute(FindApartments), _ => CanFindApartments());

        /// <summary>
        /// Gets a command to execute the plugin functionality.
        /// </summary>
        public ICommand ExecuteCommand =>
            new RelayCommand(() => RenbeRiaEvent.Run(() => SafeExecute.Execute(CreateViews)), _ => CanCreateViews());

        /// <summary>
        /// Gets a command to open popup for adding new room parameter to view name mask.
        /// </summary>
        public ICommand PopupAddParameterCommand => new RelayCommand(() => IsPopupAddParameterOpen = !IsPopupAddParameterOpen);

        /// <summary>
        /// Gets a command to add parameter to view name mask.
        /// </summary>
        public ICommand AddSelectedRoomParameterToViewNameMaskCommand =>
            new RelayCommand<TextBox>(AddSelectedRoomParameterToViewNameMask);

        /// <summary>
        /// Gets a command to open view.
        /// </summary>
        public ICommand OpenViewCommand => new RelayCommand<Apartment>(apartment => SafeExecute.Execute(() => OpenApartmentView(apartment)));

        /// <summary>
        /// Gets a command to select and show apartment rooms.
        /// </summary>
        public ICommand ShowApartmentCommand => new RelayCommand<Apartment>(
            apartment =>
            {
                // Selects the apartment's rooms in Revit and zooms to them. Any failure is shown
                // in an exception box instead of reaching the WPF command.
                try
                {
                    var roomIds = apartment.Rooms.Select(r => r.Id).ToList();
                    ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(roomIds);
                    ModPlus.UiApplication.ActiveUIDocument.ShowElements(roomIds);
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(new UserException(exception.Message, true));
                }
            });

        /// <summary>
        /// Do something after view was loaded
        /// </summary>
        public override void OnLoaded()
        {
        }

        /// <summary>
        /// Prepare configuration for use
        /// </summary>
        /// <param name="configuration">Configuration to prepare</param>
        public override void PrepareConfiguration(Configuration configuration)
        {
        }

        /// <summary>
        /// Event after loaded configurations
        /// </summary>
        public override void OnConfigurationsLoaded()
        {
            // When no configuration is selected, a default one with a localized name and the
            // default mask is added to Configurations, so it is part of the saved set, and then
            // made current. Assigning Configuration is the change that ViewModelOnPropertyChanged
            // handles.
            if (Configuration is null)
            {
                Configuration configuration = new()
                {
                    Name = Language.GetCommonItem("configuration"),
                    ViewNameMask = _defaultViewNameMask
                };
                Configurations.Add(configuration);
                Configuration = configuration;
            }

            // Document data is loaded only after a configuration exists, because template restore
            // and mask checks read Configuration.
            FillCurrentDocumentData();
        }

        /// <summary>
        /// Event before save configurations
        /// </summary>
        public override void OnConfigurationsSaving()
        {
        }

        /// <summary>
        /// Event after the view was closed
        /// </summary>
        public override void OnClosed()
        {
            // Detaches the Revit event handlers, the self-subscription and the configuration
            // handler. Subscriptions on long-lived Revit objects would otherwise keep referencing
            // this closed view model.
            RenbeRiaEvent.Run(() =>
            {
                ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;
                ModPlus.UiApplication.Application.DocumentClosing -= ApplicationOnDocumentClosing;
                PropertyChanged -= ViewModelOnPropertyChanged;

                if (_observedConfiguration is not null)
                {
                    _observedConfiguration.PropertyChanged -= ConfigurationOnPropertyChanged;
                    _observedConfiguration = null;
                }
            });
        }

        private void FillRoomParameters(Document doc)
        {
            // The cached items are copied into a new list. Names for the mask popup come only from
            // the first category item's instance parameters; the result is an empty list when
            // there are none, and the first name is preselected (null if the list is empty).
            RoomCategoryParameterNamesItems = [.. _dataCache.GetRoomCategoryParameterNames(doc)];
            RoomParametersNames = RoomCategoryParameterNamesItems.FirstOrDefault()?.InstanceParameters
                ?.Select(parameter => parameter.Name)
                .ToList()
                ?? [];
            ViewNameSelectedRoomParameter = RoomParametersNames.FirstOrDefault();
        }

        private void FillViewTemplates(Document doc)
        {
            // Clears the field, not the property, because the setter would write an empty template
            // name into the configuration during a reload.
            _selectedViewTemplate = null;

            ObservableCollection<ViewTemplateItem> templates = new();
            foreach (ViewTemplateItem template in _dataCache.GetViewTemplateItems(doc))
                templates.Add(template);

            // Assigns a fresh collection, so the removals and inserts made by
            // RestoreSelectedViewTemplate act on this copy and not on the cache's sequence.
            ViewTemplates = templates;
            RestoreSelectedViewTemplate();
        }

        private void RestoreSelectedViewTemplate()
        {
            // Removes leftover invalid items, then selects the item whose name matches the
            // configuration. If no item matches and the saved name is not blank, an invalid
            // placeholder is inserted at the top. For example, a saved name "Plan A" that is
            // missing from this document appears as an invalid item, which makes
            // IsViewTemplateValid false and disables creation. A blank saved name leaves nothing
            // selected, which counts as valid.
            var savedTemplateName = Configuration?.ViewTemplateName;
            _selectedViewTemplate = null;

            List<ViewTemplateItem> missingTemplates =
                ViewTemplates.Where(template => !template.IsValid).ToList();
            foreach (ViewTemplateItem missingTemplate in missingTemplates)
            {
                ViewTemplates.Remove(missingTemplate);
            }

            ViewTemplateItem restoredTemplate =
                ViewTemplates.FirstOrDefault(template => template.Name == savedTemplateName);

            if (restoredTemplate is null && !string.IsNullOrWhiteSpace(savedTemplateName))
            {
                restoredTemplate = new ViewTemplateItem
                {
                    Id = ElementId.InvalidElementId,
                    Name = savedTemplateName,
                    IsValid = false
                };
                ViewTemplates.Insert(0, restoredTemplate);
            }

            // The field is set directly so the setter does not write the name back or reset
            // _areViewsUpToDate. The bindings are then notified by hand.
            _selectedViewTemplate = restoredTemplate;
            OnPropertyChanged(nameof(SelectedViewTemplate));
            OnPropertyChanged(nameof(IsViewTemplateValid));
        }

        /// <summary>
        /// Replaces a null, empty or whitespace-only mask with the default so view naming always
        /// has a pattern.
        /// </summary>
        private void EnsureViewNameMask()
        {
            if (Configuration is null)
                return;

            if (string.IsNullOrWhiteSpace(Configuration.ViewNameMask))
                Configuration.ViewNameMask = _defaultViewNameMask;
        }

        private void FillCurrentDocumentData()
        {
            // The document is identified by GetHashCode, and that value keys every cache lookup.
            // For a family document only the flag and the apartment list change; the parameter and
            // template lists keep their previous contents.
            Document doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            _currentDocumentHash = doc.GetHashCode();

            if (doc.IsFamilyDocument)
            {
                IsFamilyDocument = true;
                Apartments.Clear();
            }
            else
            {
                IsFamilyDocument = false;
                Apartments.Clear();
                // The list is cleared first, so only this document's cached apartments appear;
                // with no cache entry the list stays empty.
                RestoreApartmentsFromCache(_currentDocumentHash);
                FillRoomParameters(doc);
                FillViewTemplates(doc);
                EnsureViewNameMask();
            }
        }

        private void SaveApartmentsToCache()
        {
            // Zero means no document has been loaded yet, so there is nothing to key the entry by.
            if (_currentDocumentHash == 0)
                return;

            // If any room has been deleted (IsValidObject is false), nothing is cached, and
            // returning to this document shows an empty list.
            if (Apartments.Any(apartment => apartment.Rooms.Any(room => !room.IsValidObject)))
                return;

            // Stores a copy of the current rows together with the up-to-date flag, so creation
            // stays disabled on return if it was disabled before leaving.
            _dataCache.SaveApartments(
                _currentDocumentHash,
                new ApartmentsCacheEntry([.. Apartments], _areViewsUpToDate));
        }

        private void RestoreApartmentsFromCache(int docHash)
        {
            // Reset first, so that a cache miss or a stale entry leaves creation enabled.
            _areViewsUpToDate = false;
            if (!_dataCache.TryGetApartments(docHash, out ApartmentsCacheEntry apartmentsCacheEntry))
                return;

            // An entry holding deleted rooms is removed so it is not tried again.
            if (apartmentsCacheEntry.Apartments.Any(apartment => apartment.Rooms.Any(room => !room.IsValidObject)))
            {
                _dataCache.RemoveDocumentData(docHash);
                return;
            }

            foreach (Apartment apartment in apartmentsCacheEntry.Apartments)
            {
                Apartments.Add(apartment);
            }

            _areViewsUpToDate = apartmentsCacheEntry.AreViewsUpToDate;
        }

        private static void OpenApartmentView(Apartment apartment)
        {
            // Does nothing when no view id is linked, for example for rows marked with an error
            // that never got a name.
            if (apartment?.ViewId is null || apartment.ViewId == ElementId.InvalidElementId)
                return;

            Autodesk.Revit.UI.UIDocument uidoc = ModPlus.UiApplication.ActiveUIDocument;
            // The id must resolve to a non-template View in the active document. Requesting the
            // change activates a view of the same document, so the ViewActivated handler sees the
            // same hash and does not reload.
            if (uidoc?.Document.GetElement(apartment.ViewId) is not View view || view.IsTemplate)
            {
                return;
            }

            uidoc.RequestViewChange(view);
        }

        private void AddSelectedRoomParameterToViewNameMask(TextBox textBox)
        {
            if (textBox is null || string.IsNullOrWhiteSpace(ViewNameSelectedRoomParameter))
                return;

            // Inserts the token at the caret and moves the caret past it. For example, parameter
            // Number with the caret at 4 in "Apt_" gives "Apt_<Number>" with the caret at 12.
            var parameterText = "<" + ViewNameSelectedRoomParameter + ">";
            var caretIndex = textBox.CaretIndex;
            textBox.Text = textBox.Text.Insert(caretIndex, parameterText);
            textBox.CaretIndex = caretIndex + parameterText.Length;
        }

        private bool CanFindApartments()
        {
            // A search needs the name of the room parameter that holds the apartment number.
            return !string.IsNullOrWhiteSpace(Configuration?.TargetParameterName);
        }

        private bool CanCreateViews()
        {
            // All four conditions must hold: views not yet created for the current state, a usable
            // template, a valid mask, and at least one selected row, including rows hidden by the
            // filter.
            return !_areViewsUpToDate &&
                   IsViewTemplateValid &&
                   IsViewNameMaskValid &&
                   Apartments.Any(apartment => apartment.IsSelected);
        }

        private void CreateViews()
        {
            if (Configuration is null)
                return;

            List<Apartment> selectedApartments = Apartments.Where(apartment => apartment.IsSelected).ToList();
            if (selectedApartments.Count == 0)
                return;

            Document doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // With no template selected, InvalidElementId is passed. A placeholder template cannot
            // reach this call because CanCreateViews rejects it.
            _apartmentViewCreationService.CreateViews(
                doc,
                selectedApartments,
                SelectedViewTemplate?.Id ?? ElementId.InvalidElementId,
                Configuration.ViewNameMask);
            // Re-raised so the error indicator reflects the apartments after creation.
            OnPropertyChanged(nameof(HasApartmentErrors));
            // Reached only when the service returns without throwing, which disables the command
            // until something changes.
            _areViewsUpToDate = true;
        }

        private void FindApartments()
        {
            // Clears first, so a missing configuration or target parameter leaves an empty list.
            _areViewsUpToDate = false;
            Apartments.Clear();

            Configuration configuration = Configuration;
            if (configuration is null || !CanFindApartments())
                return;

            Document doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Existing views are looked up by name. The used-name set ignores case, so within one
            // run names that differ only in case count as a collision.
            Dictionary<string, View> existingViews = ApartmentViewCreationService.GetExistingViews(doc);
            HashSet<string> usedViewNames = new(StringComparer.OrdinalIgnoreCase);
            // Reads the target parameter of each room as its apartment number, drops blank values,
            // and groups rooms by the exact string. Groups are ordered as strings, not numbers, so
            // keys 2, 10 and 1 come out as 1, 10, 2.
            var rows = RevitDataFactory.GetRooms(doc)
                .Select(room => new { Room = room, ApartmentNumber = GetParameterValue(room, configuration.TargetParameterName) })
                .Where(item => !string.IsNullOrWhiteSpace(item.ApartmentNumber))
                .GroupBy(item => item.ApartmentNumber)
                .OrderBy(group => group.Key);

            foreach (var apartmentGroup in rows)
            {
                List<Autodesk.Revit.DB.Architecture.Room> rooms = apartmentGroup.Select(item => item.Room).ToList();
                // Room areas are summed in Revit internal units (square feet), converted, and
                // rounded to one decimal. For example, 100 + 50 sq ft = 150 sq ft ≈ 13.935 m²,
                // which gives 13.9.
                var area = ConvertAreaToSquareMeters(rooms.Sum(room => room.Area));
                // One room with zero or negative area makes the whole apartment unselected and
                // gives it the err5 error text.
                var hasInvalidRoomArea = rooms.Any(room => room.Area <= 0);
                // The level is taken from the first room of the group only.
                var levelName = rooms.FirstOrDefault()?.Level?.Name ?? string.Empty;
                var isSelected = rooms.Count > 0 && area > 0 && !hasInvalidRoomArea;
                Apartment apartment = new()
                {
                    IsSelected = isSelected,
                    ApartmentIdValue = apartmentGroup.Key,
                    Rooms = new(rooms),
                    Area = area,
                    LevelName = levelName,
                    Error = isSelected ? string.Empty : Language.GetItem("err5")
                };

                if (isSelected)
                {
                    // Only selectable apartments get a view name: it is built from the mask and
                    // made unique against the names used so far in this run. If a view with that
                    // name already exists, the row is marked Existing and linked to it so
                    // OpenViewCommand can open it.
                    var uniqueViewName = ApartmentViewCreationService.ResolveUniqueViewName(
                        ApartmentViewCreationService.BuildViewName(apartment, configuration.ViewNameMask),
                        usedViewNames);
                    apartment.ViewName = uniqueViewName;
                    if (existingViews.TryGetValue(uniqueViewName, out View existingView))
                    {
                        apartment.Presence = ApartmentViewPresence.Existing;
                        apartment.ViewId = existingView.Id;
                    }
                }

                Apartments.Add(apartment);
            }
        }

        private static string GetParameterValue(Element element, string parameterName)
        {
            // A parameter that is missing or has no value returns an empty string, and that drops
            // the room from the search.
            Parameter parameter = element.LookupParameter(parameterName);
            if (parameter is null || !parameter.HasValue)
                return string.Empty;

            // Formatted display strings are preferred, with invariant-culture raw values as the
            // fallback. Trimming lets " 12 " and "12" fall into the same apartment.
            string value = parameter.StorageType switch
            {
                StorageType.String => parameter.AsString(),
                StorageType.Integer => parameter.AsValueString() ?? parameter.AsInteger().ToString(CultureInfo.InvariantCulture),
                StorageType.Double => parameter.AsValueString() ?? parameter.AsDouble().ToString(CultureInfo.InvariantCulture),
                StorageType.ElementId => parameter.AsValueString() ?? GetElementIdValue(parameter.AsElementId()).ToString(CultureInfo.InvariantCulture),
                _ => string.Empty
            };

            return value?.Trim() ?? string.Empty;
        }

        private static double ConvertAreaToSquareMeters(double area)
        {
            var squareMeters = UnitUtils.ConvertFromInternalUnits(area, UnitTypeId.SquareMeters);
            return Math.Round(squareMeters, 1);
        }

        /// <summary>
        /// Returns the id's numeric Value, used as the fallback text for ElementId parameters.
        /// </summary>
        private static long GetElementIdValue(ElementId elementId)
        {
            return elementId.Value;
        }

        private void ApartmentsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Detaching before attaching prevents a double subscription if the same apartment
            // instance is added again.
            if (e.NewItems is not null)
            {
                foreach (Apartment apartment in e.NewItems)
                {
                    apartment.PropertyChanged -= ApartmentOnPropertyChanged;
                    apartment.PropertyChanged += ApartmentOnPropertyChanged;
                }
            }

            if (e.OldItems is not null)
            {
                foreach (Apartment apartment in e.OldItems)
                {
                    apartment.PropertyChanged -= ApartmentOnPropertyChanged;
                }
            }

            // Any add or remove can change both the error state and the header checkbox state.
            OnPropertyChanged(nameof(HasApartmentErrors));
            OnPropertyChanged(nameof(AreAllApartmentsSelected));
        }

        private List<Apartment> GetVisibleApartments()
        {
            // Enumerates the filtered view, so rows hidden by the level filter are excluded.
            return ApartmentsView.OfType<Apartment>().ToList();
        }

        private bool FilterApartment(object item)
        {
            return item is Apartment apartment && LevelNameFilterContext.IsAccepted(apartment);
        }

        private void OnHeaderFilterChanged(object sender, EventArgs e)
        {
            // A pending grid edit is committed first, because ListCollectionView does not allow
            // Refresh while an item is being edited.
            ApartmentsView.CommitEdit();
            ApartmentsView.Refresh();
            OnPropertyChanged(nameof(AreAllApartmentsSelected));
        }

        private void ApartmentOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes matter here, and any of them makes previously created views
            // out of date.
            if (e.PropertyName != nameof(Apartment.IsSelected))
                return;

            _areViewsUpToDate = false;
            if (!_isUpdatingAllApartmentsSelection)
            {
                OnPropertyChanged(nameof(AreAllApartmentsSelected));
            }
        }

        private void UiApplicationOnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // ViewActivated fires on every view switch. Data is swapped only when the document
                // differs, and the outgoing document's rows are cached before the new document is
                // read.
                var newHash = e.Document.GetHashCode();

                if (_currentDocumentHash == newHash)
                    return;

                SaveApartmentsToCache();
                FillCurrentDocumentData();
            });
        }

        private void ApplicationOnDocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // Drops the cached data of the closing document so a later document with the same
                // hash code does not receive it.
                _dataCache.RemoveDocumentData(e.Document.GetHashCode());
            });
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Configuration))
                return;

            // A different configuration can mean a different target parameter or mask, so the
            // shown rows and all cached apartment lists are discarded. The new configuration is
            // then observed, its mask ensured and its template restored.
            Apartments.Clear();
            _dataCache.ClearApartments();
            ObserveConfiguration();
            EnsureViewNameMask();
            RestoreSelectedViewTemplate();
            OnPropertyChanged(nameof(IsViewNameMaskValid));
            OnPropertyChanged(nameof(HasConfiguration));
        }

        private void ObserveConfiguration()
        {
            // Detaches from the previous configuration so its edits no longer affect this view
            // model.
            if (_observedConfiguration is not null)
            {
                _observedConfiguration.PropertyChanged -= ConfigurationOnPropertyChanged;
            }

            _observedConfiguration = Configuration;
            if (_observedConfiguration is not null)
            {
                _observedConfiguration.PropertyChanged += ConfigurationOnPropertyChanged;
            }
        }

        private void ConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Editing the mask revalidates it, which updates the mask indicator and the execute
            // command's state.
            if (e.PropertyName == nameof(Configuration.ViewNameMask))
            {
                OnPropertyChanged(nameof(IsViewNameMaskValid));
            }
        }
    }
}
