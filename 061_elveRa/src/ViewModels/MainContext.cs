/*
 * View model for the plugin's main window, built on ConfigurationsContext with StatesStorageItem
 * as the saved configuration type. It reads licence and trial status in the constructor. OnLoaded
 * then creates the dimension, elevation and tag configurations from the active Revit document.
 * When the selected stored configuration changes, the current settings are written into the
 * outgoing item, and the incoming item's states are loaded into the three view models. The four
 * process commands validate the settings, set the mode flags that are read after the window
 * closes, and then close it. Two options are stored through UserConfigFileUtils instead of in
 * fields.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;
using elveRa.ViewModels.Configurations;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Contexts;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using RenbeRia;

namespace elveRa.ViewModels
{
    /// <summary>
    /// Контекст главного окна плагина
    /// </summary>
    public class MainContext : ConfigurationsContext<StatesStorageItem>
    {
        /// <summary>
        /// Subscribes to OnConfigurationChanging and to its own PropertyChanged, so that saving and
        /// loading happen around each change of Configuration.
        /// </summary>
        public MainContext(ModPlusStyle.Controls.ModPlusWindow parentWindow, bool hasPreselectedElements)
            : base(ModPlusConnector.Instance, parentWindow, true)
        {
            // The licence decides what the window offers; nothing here grants one.
            IsLicenseActive = Registration.IsFunctionBought(ModPlusConnector.Instance);
            if (!IsLicenseActive)
            {
                // The trial message and the no-licence message are never both shown, since one is
                // the negation of the other. With a licence active, neither is set and both stay
                // false.
                IsVisibleTrialVersionMessage = Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var daysLeft);
                TrialPeriodDaysLeft = daysLeft;
                IsVisibleNoLicenseMessage = !IsVisibleTrialVersionMessage;
            }

            IsVisibleProcessPreselectedElementsCommand = hasPreselectedElements;
            OnConfigurationChanging += OnBeforeConfigurationChanged;
            PropertyChanged += OnContextPropertyChanged;
        }

        /// <summary>
        /// Отображать сообщение о пробной версии
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }
        
        /// <summary>
        /// Отображать сообщение об отсутствии лицензии
        /// </summary>
        public bool IsVisibleNoLicenseMessage { get; }
        
        /// <summary>
        /// Активная ли лицензия
        /// </summary>
        public bool IsLicenseActive { get; }
        
        /// <summary>
        /// Оставшееся количество дней пробного периода
        /// </summary>
        public int TrialPeriodDaysLeft { get; }
        
        private DimensionConfiguration _dimensionConfiguration;

        /// <summary>
        /// Assigned in OnLoaded. UpdateStates, SetSelectedConfiguration and the validation all read
        /// it, so they require OnLoaded to have run first.
        /// </summary>
        public DimensionConfiguration DimensionConfiguration
        {
            get => _dimensionConfiguration;
            set
            {
                if (Equals(_dimensionConfiguration, value))
                    return;
                _dimensionConfiguration = value;
                OnPropertyChanged(nameof(DimensionConfiguration));
            }
        }
        
        private ElevationConfiguration _elevationConfiguration;

        public ElevationConfiguration ElevationConfiguration
        {
            get => _elevationConfiguration;
            set
            {
                if (Equals(_elevationConfiguration, value))
                    return;
                _elevationConfiguration = value;
                OnPropertyChanged(nameof(ElevationConfiguration));
            }
        }
        
        private TagConfiguration _tagConfiguration;

        public TagConfiguration TagConfiguration
        {
            get => _tagConfiguration;
            set
            {
                if (Equals(_tagConfiguration, value))
                    return;
                _tagConfiguration = value;
                OnPropertyChanged(nameof(TagConfiguration));
            }
        }
        
        /// <summary>
        /// Продолжить обработку
        /// </summary>
        public bool Continue { get; private set; }
        
        /// <summary>
        /// Обработать элементы в выделенном прямоугольнике
        /// </summary>
        public bool ProcessElementsByRectangle { get; private set; }
        
        /// <summary>
        /// Обработать указанные элементы
        /// </summary>
        public bool ProcessPickedElements { get; private set; }
        
        /// <summary>
        /// Отображать команду <see cref="ProcessPreselectedElementsCommand"/>
        /// </summary>
        public bool IsVisibleProcessPreselectedElementsCommand { get; }

        /// <summary>
        /// Обработать предварительно выбранные элементы
        /// </summary>
        public bool ProcessPreselectedElements { get; private set; }

        /// <summary>
        /// No backing field: the getter calls UserConfigFileUtils.GetValue with true, and the
        /// setter passes the value to SetValue before raising the change.
        /// </summary>
        public bool ShowCreationErrors
        {
            get => UserConfigFileUtils.GetValue(true);
            set
            {
                UserConfigFileUtils.SetValue(value);
                OnPropertyChanged(nameof(ShowCreationErrors));
            }
        }

        public ICommand ProcessAllElementsCommand
        {
            get
            {
                // Closes the IClosable passed as the command parameter, not ParentWindow. Only
                // Continue is set, so all three mode flags stay false; this is what sets it apart
                // from the other process commands.
                return new RelayCommand<IClosable>(
                    closable =>
                    {
                        if (!CanProcessElementsWithCurrentConfiguration())
                            return;
                        Continue = true;
                        closable.Close();
                    });
            }
        }
        
        public ICommand ProcessSelectedByRectangleElementsCommand
        {
            get
            {
                // Continue and the rectangle flag are set before the window closes, so they are
                // already in place once the window is gone.
                return new RelayCommand(() =>
                {
                    if (!CanProcessElementsWithCurrentConfiguration())
                        return;
                    Continue = true;
                    ProcessElementsByRectangle = true;
                    ParentWindow.Close();
                });
            }
        }
        
        public ICommand ProcessPickedElementsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (!CanProcessElementsWithCurrentConfiguration())
                        return;
                    Continue = true;
                    ProcessPickedElements = true;
                    ParentWindow.Close();
                });
            }
        }

        /// <summary>
        /// Set up in the same way as the rectangle and picked-element commands. Its button is shown
        /// only when the constructor got hasPreselectedElements as true.
        /// </summary>
        public ICommand ProcessPreselectedElementsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (!CanProcessElementsWithCurrentConfiguration())
                        return;
                    Continue = true;
                    ProcessPreselectedElements = true;
                    ParentWindow.Close();
                });
            }
        }

        /// <summary>
        /// Stored the same way as ShowCreationErrors, with false passed to GetValue instead of
        /// true.
        /// </summary>
        public bool DeletePreviouslyCreatedAnnotations
        {
            get => UserConfigFileUtils.GetValue(false);
            set
            {
                UserConfigFileUtils.SetValue(value);
                OnPropertyChanged(nameof(DeletePreviouslyCreatedAnnotations));
            }
        }

        /// <summary>
        /// Copies the live view-model settings into the current stored item. Each cast requires the
        /// matching subclass's GetState to return the matching state type; otherwise an
        /// InvalidCastException is thrown.
        /// </summary>
        private void UpdateStates()
        {
            if (Configuration == null)
                return;
            Configuration.DimensionConfigurationState = (DimensionConfigurationState)DimensionConfiguration.GetState();
            Configuration.ElevationConfigurationState = (ElevationConfigurationState)ElevationConfiguration.GetState();
            Configuration.TagConfigurationState = (TagConfigurationState)TagConfiguration.GetState();
        }

        /// <summary>
        /// The reverse of UpdateStates: it pushes the stored item's three states into the view
        /// models, whose SetState rebuilds their category lists.
        /// </summary>
        private void SetSelectedConfiguration()
        {
            if (Configuration == null)
                return;
            DimensionConfiguration.SetState(Configuration.DimensionConfigurationState);
            ElevationConfiguration.SetState(Configuration.ElevationConfigurationState);
            TagConfiguration.SetState(Configuration.TagConfigurationState);
        }

        /// <summary>
        /// Only configurations with Proceed on, and only their selected categories, are checked.
        /// The first selected category without a chosen type shows a warning naming the category
        /// and configuration, and returns false. Example: if Proceed is off for tags, a tags
        /// category with no type does not block processing.
        /// </summary>
        private bool CanProcessElementsWithCurrentConfiguration()
        {
            var list = new List<AnnotateConfiguration>
            {
                DimensionConfiguration,
                ElevationConfiguration,
                TagConfiguration
            };
            foreach (var annotateConfiguration in list)
            {
                if (!annotateConfiguration.Proceed)
                    continue;
                foreach (CategoryConfiguration categoryConfiguration in annotateConfiguration.CategoryConfigurations)
                {
                    if (!categoryConfiguration.IsSelected)
                        continue;
                    // Rebar in section with multi-annotation mode on is judged by
                    // SelectedMultiAnnotationType; every other category is judged by
                    // SelectedElementType.
                    if (categoryConfiguration is DimensionCategoryConfiguration
                        {
                            RevitBuiltInCategory.BuiltInCategory: BuiltInCategory.OST_Rebar,
                            RevitBuiltInCategory.CategorySpecifiedState: CategorySpecifiedState.InSection,
                            IsMultiAnnotationMode: true
                        })
                    {
                        if (((DimensionCategoryConfiguration)categoryConfiguration).SelectedMultiAnnotationType != null)
                            continue;
                    }
                    else
                    {
                        if (categoryConfiguration.SelectedElementType != null)
                            continue;
                    }
                    MessageBox.Show(
                        string.Format(Language.GetItem("err3"),
                            categoryConfiguration.RevitBuiltInCategory.DisplayName, annotateConfiguration.DisplayName),
                        MessageBoxIcon.Warning);
                    return false;
                }
            }

            return true;
        }

        private void OnBeforeConfigurationChanged(object sender, StatesStorageItem configuration)
        {
            // Runs before Configuration is switched, so the current settings are saved into the
            // outgoing item before it is detached from this context.
            UpdateStates();
            Configuration.CurrentMainContext = null;
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to a change of Configuration; other property changes, including this
            // class's own, are ignored.
            if (e.PropertyName != nameof(Configuration))
                return;
            // Loads the newly selected item into the view models, then links it back to this
            // context if it is not null.
            SetSelectedConfiguration();
            if (Configuration != null)
                Configuration.CurrentMainContext = this;
        }

        #region Overrides of OnLoaded

        /// <inheritdoc />
        public override void OnLoaded() => SafeExecute.Execute(() =>
        {
            // All three configurations are built from the same active document with localized
            // names. SafeExecute wraps the creation.
            DimensionConfiguration = new DimensionConfiguration(Language.GetItem("h4"), ModPlus.UiApplication.ActiveUIDocument.Document);
            ElevationConfiguration = new ElevationConfiguration(Language.GetItem("h5"), ModPlus.UiApplication.ActiveUIDocument.Document);
            TagConfiguration = new TagConfiguration(Language.GetItem("h6"), ModPlus.UiApplication.ActiveUIDocument.Document);
        });

        #endregion

        #region Overrides of OnClosed

        /// <inheritdoc />
        public override void OnClosed()
        {
        }

        #endregion

        #region Overrides of Configuration

        /// <inheritdoc />
        public override void PrepareConfiguration(StatesStorageItem configuration)
        {
        }

        /// <inheritdoc />
        public override void OnConfigurationsLoaded() => SetSelectedConfiguration();

        /// <inheritdoc />
        public override void OnConfigurationsSaving() => UpdateStates();
        
        #endregion
    }
}
