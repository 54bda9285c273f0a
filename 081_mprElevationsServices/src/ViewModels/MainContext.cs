/*
 * View model of the elevation-mark window. Three settings are stored through UserConfigFileUtils
 * for this plugin and are read and written on every access rather than cached here. CreateCommand
 * closes the window and then runs CreateElevations through SafeExecute. CreateElevations takes the
 * elements selected before launch, or asks the user to pick some. It then hands them, together
 * with this context, to ElevationCreationService.
 */
namespace mprElevations.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Mvvm;
    using Models;
    using Services;

    /// <summary>
    /// Настройки отметок и их создание для выбранных элементов
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Bound to this plugin's connector, so the settings belong to this plugin.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);

        /// <summary>
        /// Линейные элементы MEP: отметка по оси (иначе - по грани)
        /// </summary>
        public bool LinearMepByAxis
        {
            // Passes true as the default for when nothing has been stored yet.
            get => _userConfigFileUtils.GetValue(true);
            set
            {
                // Writes straight to the user config and then notifies the binding.
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Положение отметок перекрытий
        /// </summary>
        public SpotDimensionPosition FloorsPosition
        {
            // Passes Above as the default position for floor marks.
            get => _userConfigFileUtils.GetValue(SpotDimensionPosition.Above);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Положение отметок линейных элементов MEP
        /// </summary>
        public SpotDimensionPosition MepElementsPosition
        {
            // Passes AboveAndBelow as the default position for MEP marks.
            get => _userConfigFileUtils.GetValue(SpotDimensionPosition.AboveAndBelow);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Закрыть окно, выбрать элементы и точку, создать отметки
        /// </summary>
        public ICommand CreateCommand => new RelayCommand<IClosable>(window =>
        {
            // The window is closed before picking, so the model is free for selection. The null
            // check allows the command to run without a window.
            window?.Close();
            SafeExecute.Execute(CreateElevations);
        });

        /// <summary>
        /// Создать отметки для выбранных элементов: выделенных до запуска или выбранных в модели
        /// </summary>
        public void CreateElevations()
        {
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            var elements = GetElements(uiDoc);
            // An empty list, whether from no selection or a cancelled pick, ends the call without
            // creating anything.
            if (elements.Count == 0)
                return;

            new ElevationCreationService(uiDoc, this).Process(elements);
        }

        private static List<ElementWrapper> GetElements(UIDocument uiDoc)
        {
            var doc = uiDoc.Document;
            // Preselected ids are turned into elements, and ids that no longer resolve are
            // dropped.
            var selected = uiDoc.Selection.GetElementIds().Select(doc.GetElement).Where(e => e != null).ToList();
            if (selected.Count == 0)
            {
                try
                {
                    // Only when nothing was preselected does the user pick elements in the model,
                    // with a prompt localized from item "h1".
                    selected = uiDoc.Selection.PickObjects(ObjectType.Element, Language.GetItem("h1"))
                        .Select(doc.GetElement)
                        .ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Pressing Escape during the pick ends up here and returns an empty list
                    // instead of propagating the cancellation.
                    return new List<ElementWrapper>();
                }
            }

            // Every element is wrapped with null as the second constructor argument.
            return selected.Select(e => new ElementWrapper(e, null)).ToList();
        }
    }
}
