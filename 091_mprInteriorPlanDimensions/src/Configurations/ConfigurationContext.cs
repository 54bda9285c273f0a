/*
 * View model behind the configuration window. Its constructor first checks the licence state. It
 * then wraps the active plan view's range and collects the document's linear dimension types. Next
 * it creates one selection context per element kind plus a single grid context, and hands them to
 * six per-element configurations. Each Process command closes the window and runs the service that
 * matches its configuration. Tab positions are kept in the user config file so the window reopens
 * on the last tab.
 */
namespace mprInteriorPlanDimensions.Configurations
{
    using ModPlusAPI;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI.Mvvm;
    using Models.Wrappers;
    using Services;
    using SelectionFilters;
    using View;

    /// <summary>
    /// Configuration context
    /// </summary>
    public class ConfigurationContext
    {
        /// <summary>
        /// Needed by the commands so they can close the window before processing starts.
        /// </summary>
        private readonly ConfigurationWindow _configurationWindow;
        /// <summary>
        /// Source of the active document and view for the dimension-type lookup, the view range and
        /// every service.
        /// </summary>
        private readonly UIApplication _uiApplication;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationContext"/> class.
        /// </summary>
        public ConfigurationContext(ConfigurationWindow configurationWindow, UIApplication uiApplication)
        {
            _configurationWindow = configurationWindow;
            _uiApplication = uiApplication;

            // When the function is bought, both message flags stay false and TrialPeriodDaysLeft
            // stays 0.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                // Inside the trial period, the remaining day count is exposed together with the
                // trial message.
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var daysLeft))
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

            // The active graphical view is taken as a ViewPlan. The resulting wrapper is passed
            // only to WallsConfiguration.
            ViewRange = new ViewRangeWrapper(uiApplication.ActiveUIDocument.ActiveGraphicalView as ViewPlan);
            // This must run after _uiApplication is assigned, because NameTypesDimensions reads
            // the active document through it.
            NameTypesDimension = NameTypesDimensions();

            // Grids selection context
            var gridsSelectionContext = new ElementSelectorContext(
                Language.GetItem("h50"), uiApplication, false, configurationWindow);
            // The grid context gets its filter here. Element contexts get theirs inside their
            // configuration constructors.
            gridsSelectionContext.SetSelectionFilter(new GridsSelectionFilter(false));

            // Walls selection context
            var wallsSelectorContext = new ElementSelectorContext(
                Language.GetItem("h26"), uiApplication, false, configurationWindow);

            // Selection context for floor walls
            var floorWallsSelectorContext = new ElementSelectorContext(
                Language.GetItem("h26"), uiApplication, true, configurationWindow);

            // Selection context for floors
            var floorsSelectorContext = new ElementSelectorContext(
                Language.GetItem("h22"), uiApplication, false, configurationWindow);

            // Selection context for columns
            var columnsSelectorContext = new ElementSelectorContext(
                Language.GetItem("h10"), uiApplication, false, configurationWindow);

            // Selection context for piles
            var pilesSelectorContext = new ElementSelectorContext(
                Language.GetItem("h18"), uiApplication, false, configurationWindow);

            // Selection context for reinforcement
            var reinforcementZonesSelectorContext = new ElementSelectorContext(
                Language.GetItem("h49"), uiApplication, false, configurationWindow);

            // All six configurations receive the same dimension-type list and the same grid
            // context instance, so grids picked on one tab are visible to every tab. Only the
            // floor-walls context above was created with needSelectMoreThanOne set to true, so
            // that tab requires at least two distinct elements per pick.
            ColumnsConfiguration = new ColumnsConfiguration(
                NameTypesDimension,
                columnsSelectorContext,
                gridsSelectionContext);

            FloorsConfiguration = new FloorsConfiguration(
                NameTypesDimension,
                floorsSelectorContext,
                gridsSelectionContext);

            FloorWallsConfiguration = new FloorWallsConfiguration(
                NameTypesDimension,
                floorWallsSelectorContext,
                gridsSelectionContext);

            PilesConfiguration = new PilesConfiguration(
                NameTypesDimension,
                pilesSelectorContext,
                gridsSelectionContext);

            // Walls are the only configuration that also receives the view range.
            WallsConfiguration = new WallsConfiguration(
                NameTypesDimension,
                ViewRange,
                wallsSelectorContext,
                gridsSelectionContext);

            ReinforcementZonesConfiguration = new ReinforcementZonesConfiguration(
                NameTypesDimension,
                reinforcementZonesSelectorContext,
                gridsSelectionContext);
        }

        /// <summary>
        /// Selected tab index
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                // A stored "2" yields 2. A missing or non-numeric value falls back to 0, the first
                // tab.
                return int.TryParse(UserConfigFile.GetValue("mprInteriorPlanDimensions", "SelectedTabIndex"), out var n)
                        ? n
                        : 0;
            }

            // The index is stored as text under the same section and key that the getter reads.
            set => UserConfigFile.SetValue("mprInteriorPlanDimensions", "SelectedTabIndex", value.ToString(), true);
        }

        /// <summary>
        /// Selected reinforcement tab index
        /// </summary>
        public int SelectedTabReinforcementIndex
        {
            get
            {
                return int.TryParse(
                            UserConfigFile.GetValue("mprInteriorPlanDimensions", "SelectedTabReinforcementIndex"),
                            out var n)
                        ? n
                        : 0;
            }

            // Persists the inner reinforcement tab the same way as SelectedTabIndex. An unparsable
            // stored value reads back as 0.
            set => UserConfigFile.SetValue(
                "mprInteriorPlanDimensions",
                "SelectedTabReinforcementIndex",
                value.ToString(),
                true);
        }

        /// <summary>
        /// Process floor walls configuration
        /// </summary>
        public FloorWallsConfiguration FloorWallsConfiguration { get; }

        /// <summary>
        /// Process walls configuration
        /// </summary>
        public WallsConfiguration WallsConfiguration { get; }

        /// <summary>
        /// Process floors configuration
        /// </summary>
        public FloorsConfiguration FloorsConfiguration { get; }

        /// <summary>
        /// Process columns configuration
        /// </summary>
        public ColumnsConfiguration ColumnsConfiguration { get; }

        /// <summary>
        /// Process piles configuration
        /// </summary>
        public PilesConfiguration PilesConfiguration { get; }

        /// <summary>Reinforcement process config</summary>
        public ReinforcementZonesConfiguration ReinforcementZonesConfiguration { get; }

        /// <summary>
        /// Process floor walls command
        /// </summary>
        public ICommand ProcessFloorWalls
        {
            get
            {
                // Each access builds a new RelayCommand. The command captures the configuration
                // that exists at that moment.
                return new RelayCommand(
                    () =>
                    {
                        // The window is closed before the service runs, and nothing in this class
                        // shows it again. The same order holds in every Process command below.
                        _configurationWindow.Close();
                        new FloorWallsService(FloorWallsConfiguration, _uiApplication).Process();
                    });
            }
        }

        /// <summary>
        /// Process walls command
        /// </summary>
        public ICommand ProcessWalls
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        _configurationWindow.Close();
                        new WallsService(WallsConfiguration, _uiApplication).Process();
                    });
            }
        }

        /// <summary>
        /// Process floors command
        /// </summary>
        public ICommand ProcessFloors
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        _configurationWindow.Close();
                        new FloorsService(FloorsConfiguration, _uiApplication).Process();
                    });
            }
        }

        /// <summary>
        /// Process columns command
        /// </summary>
        public ICommand ProcessColumns
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        _configurationWindow.Close();
                        new ColumnsService(ColumnsConfiguration, _uiApplication).Process();
                    });
            }
        }

        /// <summary>
        /// Process piles command
        /// </summary>
        public ICommand ProcessPiles
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        _configurationWindow.Close();
                        new PilesService(PilesConfiguration, _uiApplication).Process();
                    });
            }
        }

        /// <summary>Reinforcement processing command</summary>
        public ICommand ProcessReinforcementZones
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        _configurationWindow.Close();
                        new ReinforcementsService(ReinforcementZonesConfiguration, _uiApplication).Process();
                    });
            }
        }

        /// <summary>
        /// Indicates need to visible trial version message
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Indicates need no license message
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }

        /// <summary>
        /// Trial period days left
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Dimension lines
        /// </summary>
        public List<DimensionTypeWrapper> NameTypesDimension { get; }

        /// <summary>
        /// Wrapped view range
        /// </summary>
        public ViewRangeWrapper ViewRange { get; }

        /// <summary>
        /// Builds the list of dimension types offered on every tab. It keeps only linear-style
        /// DimensionType elements that have more than five parameters, and sorts them by name with
        /// ModPlusAPI's ordinal comparer. Each one is wrapped, and the wrapper is flagged as
        /// default when its name equals the name of the document's default linear dimension type.
        /// BaseConfiguration falls back to that flag when no stored choice matches.
        /// </summary>
        private List<DimensionTypeWrapper> NameTypesDimensions()
        {
            // The default type is matched by name, not by id, when the wrappers are flagged below.
            var defaultDimTypeName =
                _uiApplication
                    .ActiveUIDocument
                    .Document
                    .GetElement(_uiApplication
                                    .ActiveUIDocument
                                    .Document
                                    .GetDefaultElementTypeId(ElementTypeGroup.LinearDimensionType))
                    .Name;

            // Enumerates every DimensionType element in the active document before the Linear and
            // parameter-count filter is applied.
            return new FilteredElementCollector(_uiApplication.ActiveUIDocument.Document)
                .OfClass(typeof(DimensionType))
                .Cast<DimensionType>()
                .Where(dt => dt.StyleType == DimensionStyleType.Linear && dt.Parameters.Size > 5)
                .OrderBy(dt => dt.Name, new ModPlusAPI.IO.OrdinalStringComparer())
                .Select(dt => new DimensionTypeWrapper(
                            dt,
                            dt.Name == defaultDimTypeName))
                .ToList();
        }
    }
}
