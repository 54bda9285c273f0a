using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprViewIn3D.Model;
using mprViewIn3D.Services;
using View = mprViewIn3D.View;

namespace mprViewIn3D.ViewModel
{
    /// <summary>ViewModel для основного окна секущего бокса</summary>
    internal class SectionBoxViewModel : ObservableObject, IDisposable
    {
        private RelayCommand _createSectionBoxCommand;
        private readonly Window _viewWindow;
        private readonly UIApplication _uiApp;
        private Document _lastDoc;
        private readonly ElementSelectionService _selectionService;

        /// <inheritdoc />
        public SectionBoxViewModel(
            Window viewWindow,
            SectionBox sectionBox,
            UIApplication uiApp)
        {
            _uiApp = uiApp;
            _viewWindow = viewWindow;

            SectionBox = sectionBox;
            SectionBox.PropertyChanged += SectionBoxPropertyChanged;

            _selectionService = new ElementSelectionService();

            // Слежение за сменой вида
            _uiApp.ViewActivated += OnViewActivated;
            _selectionService.PropertyChanged += SelectionServicePropertyChanged;

            RefreshAvailability();
        }

        /// <summary>Моделька</summary>
        public SectionBox SectionBox { get; set; }

        #region Доступность элементов управления

        public bool IsManualOrientationAvailable { get; set; }

        public bool IsLinkSelectionAvailable { get; set; }

        public bool IsSectionBoxAvailable { get; set; }

        #endregion

        #region Команды

        /// <summary>Создание секущего бокса</summary>
        public RelayCommand CreateSectionBoxCommand =>
            _createSectionBoxCommand ?? (_createSectionBoxCommand = new RelayCommand(ExecuteCreateSectionBox));

        #endregion

        /// <inheritdoc />
        public void Dispose()
        {
            // The unsubscribe from ViewActivated goes through RevitEvent so it runs in a Revit API
            // context; the model and service handlers are plain .NET events and are removed right
            // away.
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
            SectionBox.PropertyChanged -= SectionBoxPropertyChanged;
            _selectionService.PropertyChanged -= SelectionServicePropertyChanged;
        }

        /// <summary>Выполнение команды создания секущего бокса</summary>
        private void ExecuteCreateSectionBox()
        {
            RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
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
                    // Обёрнуто в try/finally, чтобы флаг IsPicking гарантированно сбрасывался
                    // даже если при получении/создании бокса возникла ошибка
                    _viewWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _selectionService.IsPicking = false;
                    }));
                }
            }));
        }

        /// <summary>Диспетчеризация изменений в моделе секущего бокса</summary>
        private void SectionBoxPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Изменение размера бокса
            if (e.PropertyName == "BoxScale")
            {
                RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                {
                    SectionBox.ResizeSectionBox();
                }));
            }
            // Вкл / выкл секущего бокса
            else if (e.PropertyName == "IsSectionBoxActive")
            {
                RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                {
                    SectionBox.ApplySectionBoxActive();
                }));
            }
        }

        /// <summary>Управление видимостью вида и активацией при переходе в режим выбора элемента</summary>
        private void SelectionServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ElementSelectionService.IsPicking))
                return;

            try
            {
                // На время выбора элементов окно скрывается, после - показывается и активируется
                if (_selectionService.IsPicking)
                {
                    _viewWindow.Hide();
                }
                else
                {
                    _viewWindow.Show();
                    _viewWindow.Activate();
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>Слежение за сменой активного вида в Revit</summary>
        private void OnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            // Нет активного документа - ничего не делаем
            var doc = (sender as UIApplication)?.ActiveUIDocument?.Document;
            // Returns before RefreshAvailability, so switching to a state with no document leaves
            // the controls as they were.
            if (doc == null)
                return;

            RefreshAvailability();

            // Если документ не изменился (смена вида внутри того же документа) -
            // сохраняем текущий бокс и не пересоздаём
            if (_lastDoc != null && doc.Equals(_lastDoc))
                return;

            _lastDoc = doc;

            // _lastDoc is already updated here, so a document switch during picking never rebuilds
            // the box, even after picking ends.
            if (_selectionService.IsPicking)
                return;

            RecreateSectionBox();
        }

        /// <summary>Пересоздаёт модель секущего бокса, сохраняя состояние PropertyChanged-подписки</summary>
        private void RecreateSectionBox()
        {
            // The handler is removed from the old model first, so it stops driving Revit changes
            // once it is replaced.
            if (SectionBox != null)
                SectionBox.PropertyChanged -= SectionBoxPropertyChanged;

            SectionBox = new SectionBox();
            SectionBox.PropertyChanged += SectionBoxPropertyChanged;

            // Синхронизация активности бокса для доступного вида
            if (IsSectionBoxAvailable)
                SectionBox.SyncSectionBoxActive();

            // Raised after the new model is wired up, so bindings such as the slider's
            // SectionBox.BoxScale switch over to the new instance.
            OnPropertyChanged(nameof(SectionBox));
        }

        /// <summary>Обновление доступности элементов управления по текущему виду</summary>
        private void RefreshAvailability()
        {
            var uiDoc = _uiApp.ActiveUIDocument;
            if (uiDoc == null)
                return;
            var doc = uiDoc.Document;
            var view = uiDoc.ActiveGraphicalView;

            // Only non-template 3D views can hold a section box; any other view turns the box
            // controls off.
            IsSectionBoxAvailable = view is View3D { IsTemplate: false };
            OnPropertyChanged(nameof(IsSectionBoxAvailable));
            // Доступность переключателя синхронизируется после обновления OnPropertyChanged
            if (IsSectionBoxAvailable)
                SectionBox.SyncSectionBoxActive();

            // Если нет документа или активный вид - спецификация, блокируем
            // выбор связи и переключаем на выбор модели
            if (doc == null || uiDoc.ActiveView is ViewSchedule)
            {
                IsLinkSelectionAvailable = false;
                IsManualOrientationAvailable = false;
                // Setting these model properties may raise PropertyChanged on SectionBox, but
                // names other than BoxScale and IsSectionBoxActive are ignored by
                // SectionBoxPropertyChanged.
                SectionBox.IsModelElement = true;
                SectionBox.IsManualMode = false;

                OnPropertyChanged(nameof(IsManualOrientationAvailable));
                OnPropertyChanged(nameof(IsLinkSelectionAvailable));
            }
            else
            {
                IsManualOrientationAvailable = true;

                // Выбор элементов из связи, если есть хотя бы одна модель связи с доступным документом
                IsLinkSelectionAvailable = new FilteredElementCollector(doc)
                    .OfClass(typeof(RevitLinkInstance))
                    .Cast<RevitLinkInstance>()
                    .Any(link => link.GetLinkDocument() != null);

                OnPropertyChanged(nameof(IsLinkSelectionAvailable));
                OnPropertyChanged(nameof(IsManualOrientationAvailable));
                OnPropertyChanged(nameof(SectionBox));
            }
        }
    }
}
