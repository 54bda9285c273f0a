/*
 * Backs the section box window: it holds the current SectionBox, the availability flags the view
 * binds to, and a command that picks elements and builds the box. It reacts to three sources.
 * SectionBox changes to scale or active state are pushed to Revit through RenbeRiaEvent.Run. The
 * selection service's IsPicking hides or shows the window. Revit's ViewActivated refreshes the
 * flags and, when the document changes, replaces the SectionBox. Dispose detaches all three
 * handlers, and Command calls it when the window closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprViewIn3D.Model;
using mprViewIn3D.Services;
using View3D = Autodesk.Revit.DB.View3D;

namespace mprViewIn3D.ViewModel
{
    internal class SectionBoxViewModel : ObservableObject, IDisposable
    {
        private RelayCommand _createSectionBoxCommand;
        private readonly Window _viewWindow;
        private readonly UIApplication _uiApp;
        /// <summary>
        /// Last document seen by OnViewActivated. It is null until the first activation, so that
        /// activation always replaces the box unless a pick is in progress.
        /// </summary>
        private Document _lastDoc;
        /// <summary>
        /// This is its own service instance, separate from the one Command.Execute uses for the
        /// initial selection.
        /// </summary>
        private readonly ElementSelectionService _selectionService;

        public SectionBoxViewModel(Window viewWindow, SectionBox sectionBox, UIApplication uiApp)
        {
            _uiApp = uiApp;
            _viewWindow = viewWindow;
            SectionBox = sectionBox;
            // RecreateSectionBox later moves this subscription onto each replacement instance.
            SectionBox.PropertyChanged += SectionBoxPropertyChanged;

            _selectionService = new ElementSelectionService();
            _uiApp.ViewActivated += OnViewActivated;
            _selectionService.PropertyChanged += SelectionServicePropertyChanged;

            // Sets the flags for whatever view is active when the window opens.
            RefreshAvailability();
        }

        /// <summary>
        /// Создаваемый объект
        /// </summary>
        public SectionBox SectionBox { get; set; }

        /// <summary>
        /// Возможность изменения положения вручную
        /// </summary>
        public bool IsManualOrientationAvailable { get; set; }

        /// <summary>
        /// Возможность выбора элементов со связей
        /// </summary>
        public bool IsLinkSelectionAvailable { get; set; }

        /// <summary>
        /// Доступность создания SB
        /// </summary>
        public bool IsSectionBoxAvailable { get; set; }

        /// <summary>
        /// Выполнение команды для создания секущего контура
        /// </summary>
        public RelayCommand CreateSectionBoxCommand => _createSectionBoxCommand ?? (_createSectionBoxCommand = new RelayCommand(ExecuteCreateSectionBox));

        public void Dispose()
        {
            // Отписаться от событий Revit нужно внутри валидного Revit-контекста.
            RenbeRiaEvent.Run(() =>
            {
                try
                {
                    _uiApp.ViewActivated -= OnViewActivated;
                }
                catch
                {
                    // ignore
                }
            });
            // Detaches from the current SectionBox, which after a document switch is the
            // replacement instance.
            SectionBox.PropertyChanged -= SectionBoxPropertyChanged;
            _selectionService.PropertyChanged -= SelectionServicePropertyChanged;
        }

        /// <summary>
        /// Picks elements using the model-or-link and manual-mode choices stored on SectionBox. It
        /// stops when nothing was picked; otherwise it builds the box from the selection and its
        /// orienting element.
        /// </summary>
        private void ExecuteCreateSectionBox()
        {
            RenbeRiaEvent.Run(() =>
            {
                SafeExecute.Execute(() =>
                {
                    try
                    {
                        _selectionService.GetElements(SectionBox.IsModelElement, SectionBox.IsManualMode);

                        if (_selectionService.IsSelectionEmpty())
                            return;

                        SectionBox.CreateSectionBox(_selectionService.SelectedElements, _selectionService.OrientElement);
                    }
                    finally
                    {
                        // Runs on every outcome, including an empty pick or an exception. Clearing
                        // IsPicking on the window's dispatcher triggers
                        // SelectionServicePropertyChanged, which shows the window again.
                        _viewWindow.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _selectionService.IsPicking = false;
                        }));
                    }
                });
            });
        }

        /// <summary>
        /// Only BoxScale and IsSectionBoxActive are pushed to Revit; other property changes are
        /// ignored here.
        /// </summary>
        private void SectionBoxPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SectionBox.BoxScale))
            {
                RenbeRiaEvent.Run(() =>
                    SafeExecute.Execute(() =>
                    {
                        SectionBox.ResizeSectionBox();
                    }));
            }
            else if (e.PropertyName == nameof(SectionBox.IsSectionBoxActive))
            {
                RenbeRiaEvent.Run(() =>
                    SafeExecute.Execute(() =>
                    {
                        SectionBox.ApplySectionBoxActive();
                    }));
            }
        }

        /// <summary>
        /// Hides the window while IsPicking is true, and shows and activates it once it turns
        /// false. Exceptions from the window are ignored.
        /// </summary>
        private void SelectionServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ElementSelectionService.IsPicking)) return;

            try
            {
                if (_selectionService.IsPicking)
                {
                    _viewWindow.Hide();
                }
                else
                {
                    // После выбора нужно "вытащить" окно на передний план
                    _viewWindow.Show();
                    _viewWindow.Activate();
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (!(sender is UIApplication app))
                return;

            var doc = app.ActiveUIDocument?.Document;
            if (doc == null)
                return;

            // The flags are refreshed on every activation, even within the same document.
            RefreshAvailability();

            // similar doc
            if (_lastDoc != null && doc.Equals(_lastDoc))
                return;

            // Only a document change gets this far. For example, moving from a plan to a 3D view
            // in one file refreshes the flags but keeps the box.
            _lastDoc = doc;

            // Не пересоздавать во время выбора
            if (_selectionService.IsPicking)
                return;

            RecreateSectionBox();
        }

        /// <summary>
        /// Moves the handler from the old box to a new one with default settings. The active state
        /// is synced only in a usable 3D view, and a notification lets the bindings pick up the new
        /// instance.
        /// </summary>
        private void RecreateSectionBox()
        {
            if (SectionBox != null) SectionBox.PropertyChanged -= SectionBoxPropertyChanged;
            SectionBox = new SectionBox();
            SectionBox.PropertyChanged += SectionBoxPropertyChanged;
            if (IsSectionBoxAvailable)
                SectionBox.SyncSectionBoxActive();
            OnPropertyChanged(nameof(SectionBox));
        }

        private void RefreshAvailability()
        {
            var uiDoc = _uiApp.ActiveUIDocument;
            // With no active UI document, the flags keep their previous values.
            if (uiDoc == null)
                return;

            var doc = uiDoc.Document;
            var view = uiDoc.ActiveGraphicalView;

            // Section Box работает только в 3D-виде, не являющемся шаблоном
            IsSectionBoxAvailable = view is View3D && !view.IsTemplate;
            OnPropertyChanged(nameof(IsSectionBoxAvailable));
            if (IsSectionBoxAvailable)
                SectionBox.SyncSectionBoxActive();

            // With no document, or with a schedule as the active view, the link and manual options
            // are turned off. SectionBox is also reset to model elements with automatic
            // orientation, so the next pick uses those settings.
            if (doc == null || uiDoc.ActiveView is ViewSchedule)
            {
                IsLinkSelectionAvailable = false;
                IsManualOrientationAvailable = false;
                SectionBox.IsModelElement = true;
                SectionBox.IsManualMode = false;
                OnPropertyChanged(nameof(IsManualOrientationAvailable));
                OnPropertyChanged(nameof(IsLinkSelectionAvailable));
            }
            else
            {
                IsManualOrientationAvailable = true;
                // Only loaded links count: one link with a non-null link document is enough, even
                // if the other links are unloaded.
                IsLinkSelectionAvailable = new FilteredElementCollector(doc)
                    .OfClass(typeof(RevitLinkInstance))
                    .Cast<RevitLinkInstance>()
                    .Any(link => link.GetLinkDocument() != null);
                OnPropertyChanged(nameof(IsLinkSelectionAvailable));
                OnPropertyChanged(nameof(IsManualOrientationAvailable));
                // Raised so that bindings reread the SectionBox flags changed above.
                OnPropertyChanged(nameof(SectionBox));
            }
        }
    }
}
