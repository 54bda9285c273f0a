/*
 * Manages the list of family parameters in the main window and writes them into a set of families.
 * Parameters come from the shared parameter file, presets or Excel import, and each one goes
 * through the base class's duplicate check before a single result report is shown. FamiliesContext
 * supplies the families to process. A run creates every checked parameter in each family, then
 * sets values and then formulas in two later passes, and saves and reloads families that were not
 * opened ones. The _executed flag set by that run tells Closing whether the placeholder document
 * still has to be opened.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using dalnoRex.Enums;
using dalnoRex.Models;
using dalnoRex.Models.ParameterModels.Create;
using dalnoRex.Models.Presets;
using dalnoRex.Services;
using dalnoRex.ViewModels;
using dalnoRex.Views;
using dalnoRex.Views.Windows;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle;
using dalnoRex.Models.ParameterModels;
using ModPlusStyle.Controls;

namespace dalnoRex.PartContexts
{
    /// <summary>
    /// Single departure context for creating parameters in families
    /// </summary>
    public class CreateInFamiliesContext : BaseCreateContext
    {
        /// <summary>
        /// Built with a null second argument. It handles both the Excel export and the Excel import
        /// of family parameters.
        /// </summary>
        private readonly ExcelExportImportService _excelExportImportService;
        /// <summary>
        /// One instance serves every family and parameter of a run. It performs the creation, value
        /// and formula steps.
        /// </summary>
        private readonly CreateParameterService _createParameterService;
        /// <summary>
        /// Becomes true as soon as Execute starts, even if the run later throws, and is never
        /// reset.
        /// </summary>
        private bool _executed;

        /// <summary>
        /// Creating a context
        /// </summary>
        /// <param name="mainContext">Main window context</param>
        /// <param name="userSettingsService">The settings service</param>
        public CreateInFamiliesContext(MainContext mainContext, UserSettingsService userSettingsService) 
            : base(mainContext)
        {
            _createParameterService = new CreateParameterService();
            _excelExportImportService = new ExcelExportImportService(ParameterFactory, null);
            AddSpfParametersCommand = new RelayCommand(AddSpfParameters);

            FamiliesContext = new FamiliesContext(
                UiApplication,
                userSettingsService,
                nameof(CreateInFamiliesContext));

            // The three header filters share the Parameters collection. Each pairs a filtered
            // property of CreateFamilyParameter with its visibility property, both named through
            // nameof so a rename breaks the build instead of the binding.
            FormulaHeaderContext = new HeaderFilterContext(
                Parameters,
                ModPlusAPI.Language.GetCommonItem("formula"),
                nameof(CreateFamilyParameter.Formula),
                nameof(CreateFamilyParameter.IsVisibleByFormula));
            DefaultValueHeaderContext = new HeaderFilterContext(
                Parameters,
                ModPlusAPI.Language.GetCommonItem("value"),
                nameof(CreateFamilyParameter.ValueValue),
                nameof(CreateFamilyParameter.IsVisibleByValue));
            ReportParameterHeaderContext = new HeaderFilterContext(
                Parameters,
                ModPlusAPI.Language.GetItem("t201"),
                nameof(CreateFamilyParameter.ReportParameterFilterString),
                nameof(CreateFamilyParameter.IsVisibleByReportParameter));
        }

        /// <summary>
        /// Фильтрация формул
        /// </summary>
        public HeaderFilterContext FormulaHeaderContext { get; }

        /// <summary>
        /// Фильтрация по значения по умолчанию
        /// </summary>
        public HeaderFilterContext DefaultValueHeaderContext { get; }

        /// <summary>
        /// Фильтрация по сопутствующему параметру
        /// </summary>
        public HeaderFilterContext ReportParameterHeaderContext { get; }

        /// <summary>
        /// Context families
        /// </summary>
        public FamiliesContext FamiliesContext { get; }

        /// <summary>
        /// Edit formula command
        /// </summary>
        public ICommand EditFormulaCommand
        {
            get
            {
                // A new command object is built on every get. The overlay covers the window while
                // the dialog is open, and the finally block removes it even when editing throws.
                return new RelayCommand<CreateFamilyParameter>(parameter => SafeExecute.Execute(() =>
                {
                    var currentWindow = Interop.GetCurrentWindow();
                    currentWindow.ShowOverlay();
                    var firstFamily = FamiliesContext.Families.FirstOrDefault();
                    try
                    {
                        // With at least one family loaded, the formula is edited through the first
                        // family's manager, which gets every checked parameter including the
                        // edited one. With no families, a plain dialog is shown instead.
                        if (firstFamily != null)
                        {
                            var familyManagerService = firstFamily.GetFamilyManagerService();
                            // The formula changes only when this call returns true. On false the
                            // previous formula is kept.
                            if (familyManagerService.EditFormulaWithCreateTemporaryParameters(
                                Parameters.OfType<CreateFamilyParameter>().Where(p => p.IsChecked).ToList(),
                                parameter, currentWindow, out string outValue))
                                parameter.Value.Formula = outValue;
                        }
                        else
                        {
                            // The list offered to the formula editor holds only checked parameters
                            // and leaves out the parameter being edited, so it cannot refer to
                            // itself.
                            var context = new EditFormulaContext(
                                parameter.Value.Formula,
                                parameter.Name,
                                null,
                                Parameters.OfType<CreateFamilyParameter>().Where(p => p.IsChecked && (p != parameter)).Select(p => new FormulaEditParameter(p)).ToList(),
                                ThemeManager.GetTheme(currentWindow.Resources).IsDark);
                            var window = new EditFormulaWindow { Owner = currentWindow, DataContext = context };
                            // ShowDialog returns a nullable bool, and both null and false count as
                            // cancel, leaving the formula untouched.
                            if (window.ShowDialog().GetValueOrDefault())
                            {
                                parameter.Value.Formula = context.Formula;
                            }
                        }
                    }
                    finally
                    {
                        currentWindow.HideOverlay();
                    }
                }));
            }
        }

        /// <summary>
        /// Add new family parameter
        /// </summary>
        public ICommand AddFamilyParameter
        {
            get
            {
                // The DataGrid arrives as the command parameter and is used only to scroll to the
                // new row. Unlike the other ways of adding parameters, this one skips the
                // duplicate check.
                return new RelayCommand<DataGrid>(dataGrid => SafeExecute.Execute(() =>
                {
                    var parameter = ParameterFactory.CreateFamilyParameter();
                    Parameters.Add(parameter);
                    dataGrid.ScrollIntoView(parameter);
                }));
            }
        }

        /// <summary>
        /// Parameter property change command
        /// </summary>
        public ICommand ReportParameterChangedCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(parameters => SafeExecute.Execute(() =>
                {
                    // Element 0 must be the row whose report parameter changed, and element 1 the
                    // grid's selected items. The casts throw if the binding passes anything else.
                    var baseReportParameter = (CreateFamilyParameter)parameters.Parameters[0];
                    var selectedParameters = ((IList<object>)parameters.Parameters[1])
                        .OfType<CreateFamilyParameter>()
                        .ToList();
                    foreach (var supParameter in selectedParameters)
                    {
                        // A selected row is skipped when it is the source row itself or when its
                        // CanCreate is false. All other selected rows receive the source's
                        // ReportParameter.
                        if ((supParameter == baseReportParameter) | !supParameter.CanCreate)
                            continue;
                        supParameter.ReportParameter = baseReportParameter.ReportParameter;
                    }
                }));
            }
        }

        /// <summary>
        /// Run command
        /// </summary>
        public ICommand ExecuteCommand
        {
            get
            {
                // The run is enabled only when at least one parameter is both checked and
                // creatable, and at least one family is loaded.
                return new RelayCommand(() => SafeExecute.Execute(Execute), obj =>
                    Parameters.OfType<CreateFamilyParameter>().Any(i => i.IsChecked && i.CanCreate) &&
                    FamiliesContext.Families.Any());
            }
        }

        /// <inheritdoc />
        public override void Closing()
        {
            // The placeholder is opened only when families were loaded and no run happened. After
            // a run, Execute has already handled it for non-opened sources.
            if (!_executed && FamiliesContext.Families.Count > 0)
            {
                Interop.PlaceHolderService.OpenAndActivatePlaceHolder();
            }

            // The families context is closed before its settings are saved. Both steps happen
            // whether or not a run took place.
            FamiliesContext.Closing(false);

            FamiliesContext.SaveSettings();
        }

        /// <inheritdoc />
        protected override void SavePreset()
        {
            // The preset stores every family parameter in the list, checked or not, in list order.
            var preset = new CreateInFamiliesPreset
            {
                Items = Parameters.OfType<CreateFamilyParameter>()
                    .Select(p => new CreateInFamiliesPresetItem(p)).ToList()
            };
            PresetsContext.SavePreset(preset);
        }

        /// <inheritdoc />
        protected override void LoadPreset()
        {
            PresetsContext.LoadPreset(
                PartContextType.CreateParametersInFamilies,
                preset =>
                {
                    var resultService = new ResultService();
                    // Preset items whose conversion returns false are skipped. The rest go through
                    // the duplicate check against the current list.
                    foreach (var presetItem in ((CreateInFamiliesPreset)preset).Items)
                    {
                        if (presetItem.TryGetCreateFamilyParameter(
                            ParameterGroups,
                            ParameterDataTypes,
                            MainContext.SpfContext.CurrentSpf,
                            resultService,
                            ParameterFactory,
                            out CreateFamilyParameter familyParameter))
                        {
                            AddParameterWithCheckDuplicate(familyParameter, resultService);
                        }
                    }

                    // One report is shown after all items are processed, not one per item.
                    resultService.Show(Interop.GetCurrentWindow());
                });
        }

        /// <inheritdoc />
        protected override void ExportToExcel()
        {
            // All family parameters are exported, including unchecked ones.
            _excelExportImportService.ExportCreateFamilyParameters(Parameters.OfType<CreateFamilyParameter>());
        }

        /// <inheritdoc />
        protected override void ImportFromExcel()
        {
            var resultService = new ResultService();
            // Each imported parameter passes the same duplicate check as preset and shared-file
            // parameters, and one combined report is shown at the end.
            foreach (var parameter in _excelExportImportService.ImportCreateFamilyParameters(
                         ParameterGroups,
                         ParameterDataTypes,
                         MainContext.SpfContext.CurrentSpf,
                         resultService))
            {
                AddParameterWithCheckDuplicate(parameter, resultService);
            }

            resultService.Show(Interop.GetCurrentWindow());
        }

        private void AddSpfParameters()
        {
            SafeExecute.Execute(() =>
            {
                MainContext
                    .SpfContext
                    .SelectSharedParametersFromSharedFile(definitions =>
                    {
                        // An empty selection returns early, so no report window appears.
                        if (!definitions.Any())
                            return;
                        var createFamilyParameters = new List<CreateFamilyParameter>();
                        foreach (var spfDefinition in definitions)
                        {
                            // Every selected definition becomes a shared family parameter tied to
                            // the current shared parameter file.
                            createFamilyParameters.Add(ParameterFactory.CreateFamilySharedParameter(
                                MainContext.SpfContext.CurrentSpf,
                                spfDefinition,
                                ParameterGroups,
                                ParameterDataTypes));
                        }

                        if (createFamilyParameters.Count <= 0)
                            return;
                        var resultService = new ResultService();
                        foreach (var createFamilyParameter in createFamilyParameters)
                        {
                            AddParameterWithCheckDuplicate(createFamilyParameter, resultService);
                        }

                        resultService.Show(Interop.GetCurrentWindow());
                    });
            });
        }

        private void Execute()
        {
            // Set before any work so that Closing skips reopening the placeholder, even if this
            // run fails.
            _executed = true;
            // The current window must be a MainWindow, because the cast throws otherwise. That
            // window serves as the progress display.
            var progressDialog = (MainWindow)Interop.GetCurrentWindow();
            try
            {
                progressDialog.SetProgressVisibility(true);

                var resultService = new ResultService();

                var families = FamiliesContext.Families.ToList();
                var createFamilyParameters = Parameters.OfType<CreateFamilyParameter>().Where(p => p.IsChecked).ToList();

                // Each family takes one step per parameter plus one step for values and one for
                // formulas. For example, 3 families with 4 checked parameters give 3×4 + 3×2 = 18
                // steps, which matches the index increments below.
                progressDialog.SetProgressMaximum((families.Count * createFamilyParameters.Count) + (families.Count * 2));
                var index = 0;

                // For sources other than opened families or the current family, the placeholder is
                // activated first. Each such family is later saved through it.
                if (FamiliesContext.FamilySource != FamilySource.OpenedFamilies &&
                    FamiliesContext.FamilySource != FamilySource.CurrentFamily)
                {
                    Interop.PlaceHolderService.OpenAndActivatePlaceHolder();
                }

                for (var i = 0; i < families.Count; i++)
                {
                    var family = families[i];
                    progressDialog.SetProgressFirstText(
                        $"{ModPlusAPI.Language.GetItem("t33")} {i + 1}/{families.Count}: {family.Name}");
                    var familyManagerService = family.GetFamilyManagerService();
                    // This runs before any parameter is created in the family.
                    familyManagerService.CreateTypeIfNoAny();

                    // Only parameters whose creation returned a non-null result are collected.
                    // Values and formulas are applied to those alone.
                    var temporaryCreateParameters = new List<CreatedFamilyParameterInfo>();
                    for (var j = 0; j < createFamilyParameters.Count; j++)
                    {
                        var createFamilyParameter = createFamilyParameters[j];
                        index++;
                        progressDialog.SetProgressValue(index);
                        progressDialog.SetProgressSecondText(
                            $"{ModPlusAPI.Language.GetItem("t34")} {j + 1}/{createFamilyParameters.Count}: {createFamilyParameter.Name}");
                        var createdParameter =
                            _createParameterService.CreateFamiliyParameter(
                                family, createFamilyParameter, familyManagerService!, resultService);
                        if (createdParameter != null)
                            temporaryCreateParameters.Add(createdParameter);
                    }

                    index++;
                    progressDialog.SetProgressValue(index);
                    progressDialog.SetProgressSecondText(ModPlusAPI.Language.GetItem("t35"));
                    // Values for all new parameters are set before any formula is. A formula
                    // referring to another parameter created in this run therefore finds it
                    // already present.
                    foreach (var temporaryCreateParameter in temporaryCreateParameters)
                    {
                        _createParameterService.SetFamilyParameterValue(
                            temporaryCreateParameter, familyManagerService!, resultService);
                    }

                    index++;
                    progressDialog.SetProgressValue(index);
                    progressDialog.SetProgressSecondText(ModPlusAPI.Language.GetItem("t36"));
                    // Formulas are set in a separate pass after every parameter of this family
                    // exists.
                    foreach (var temporaryCreateParameter in temporaryCreateParameters)
                    {
                        _createParameterService.SetFamilyParameterFormula(
                            temporaryCreateParameter, familyManagerService!, resultService);
                    }

                    // Only families from the OpenedFamilies source are left without saving. All
                    // others, including the current family, are saved through the placeholder and
                    // loaded back.
                    if (family.FamilySource != FamilySource.OpenedFamilies)
                    {
                        family.Save(Interop.PlaceHolderService.GetPlaceHolder());
                        family.LoadBack();
                    }
                }

                // When the loop throws, the report is not shown and the window stays open, but the
                // finally block still hides the progress display.
                resultService.Show(progressDialog);
                progressDialog.Close();
            }
            finally
            {
                progressDialog?.SetProgressVisibility(false);
            }
        }
    }
}
