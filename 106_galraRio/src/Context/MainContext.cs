/*
 * Backs the split window. It holds what to split (walls, columns), the list of split methods with
 * the current one, and extra top and bottom offsets, all bindable through change notifications.
 * Split drives a run in a fixed order: pick walls and columns, let the current method pick its own
 * elements, then hand everything to the split service with offsets converted from millimetres to
 * feet. Results are shown only when the service recorded any.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using galraRio.SelectionFilters;
using galraRio.Wrappers;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using RenbeRia.Utils;

namespace galraRio.Context
{
    /// <summary>
    /// Контекст окна: что разрезать, способ разрезания и дополнительные смещения частей
    /// </summary>
    public class MainContext : ObservableObject
    {
        private readonly UIApplication _uiApplication;
        private IPartContext _currentContext;
        private bool _splitWalls = true;
        private bool _splitColumns = true;
        private double _topOffset;
        private double _bottomOffset;

        public MainContext(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            // Levels are read once and sorted upward by project elevation; the same list instance
            // goes to the by-levels context and to the split service.
            Levels = new FilteredElementCollector(uiApplication.ActiveUIDocument.Document)
                .OfClass(typeof(Level))
                .Cast<Level>()
                .OrderBy(l => l.ProjectElevation)
                .Select(l => new LevelWrapper(l))
                .ToList();
            // The first entry, splitting by levels, becomes the initial CurrentContext.
            Contexts = new List<IPartContext>
            {
                new ByLevelsContext(Levels),
                new ByReferencePlanesContext(),
                new ByElementsContext(),
                new MaximumHeightContext(),
                new ExactHeightContext(),
                new CountContext()
            };
            // Set through the field, so no change notification fires during construction.
            _currentContext = Contexts[0];
        }

        /// <summary>Уровни документа по возрастанию отметки</summary>
        public List<LevelWrapper> Levels { get; }

        /// <summary>Контексты способов разрезания</summary>
        public List<IPartContext> Contexts { get; }

        /// <summary>Текущий способ разрезания</summary>
        public IPartContext CurrentContext
        {
            get => _currentContext;
            set
            {
                _currentContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Разрезать стены</summary>
        public bool SplitWalls
        {
            get => _splitWalls;
            set
            {
                _splitWalls = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Разрезать колонны</summary>
        public bool SplitColumns
        {
            get => _splitColumns;
            set
            {
                _splitColumns = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Дополнительное смещение верха частей (мм)</summary>
        public double TopOffset
        {
            get => _topOffset;
            set
            {
                _topOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Дополнительное смещение низа частей (мм)</summary>
        public double BottomOffset
        {
            get => _bottomOffset;
            set
            {
                _bottomOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Выбор стен и колонн, затем элементов способа разрезания, и разрезание. Результаты с ошибками показываются в окне
        /// </summary>
        public void Split()
        {
            var doc = _uiApplication.ActiveUIDocument.Document;
            var selection = _uiApplication.ActiveUIDocument.Selection;
            // The filter receives both flags, so with SplitColumns off only walls can be picked;
            // cancelling this prompt throws before anything else is done.
            var elements = selection
                .PickObjects(ObjectType.Element, new WallsAndColumnsSelectionFilter(SplitWalls, SplitColumns), Language.GetItem("h1"))
                .Select(r => doc.GetElement(r))
                .ToList();
            // Method-specific picking follows the element pick, so its prompts come second.
            CurrentContext.PickElements(selection);

            var resultService = new ResultService();
            // Picked elements are sorted by type: walls go into WallWrapper, and every family
            // instance goes into ColumnWrapper.
            var walls = elements.OfType<Wall>().Select(w => new WallWrapper(w)).ToList();
            var columns = elements.OfType<FamilyInstance>().Select(c => new ColumnWrapper(c)).ToList();
            // Offsets are entered in millimetres and converted to feet, Revit's internal length
            // unit; 300 mm becomes about 0.984 ft.
            new SplitService(_uiApplication, resultService, Levels, TopOffset.MmToFt(), BottomOffset.MmToFt())
                .Split(walls, columns, CurrentContext);

            // The results window opens only if the service recorded something, and it is parented
            // to the Revit window.
            if (!resultService.IsEmpty())
                resultService.ShowByType(RenbeRia.ModPlus.GetRevitWindowHandle());
        }
    }
}
