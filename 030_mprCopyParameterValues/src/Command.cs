/*
 * Runs the plugin command inside Revit. It reports the command start to the statistics service,
 * then builds a new SimpleInjector container holding the views, view models, copy rules, process
 * variants and services. Next it resolves the main window through a model factory and shows that
 * window modally. The container is exposed through a public static property and is replaced on
 * every run. An exception at either stage is shown in an exception box and turns the result into
 * Failed rather than escaping to Revit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.App;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprCopyParameterValues.Services;
using mprCopyParameterValues.View;
using mprCopyParameterValues.ViewModels;
using mprCopyParameterValues.ViewModels.CopyRules;
using SimpleInjector;

namespace mprCopyParameterValues
{
    /// <summary>
    /// With manual transaction mode, Revit opens no transaction around the command, so any code
    /// that changes the model must start its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Gets di container
        /// </summary>
        public static Container DiContainer { get; private set; }

        /// <summary>
        /// The command execution
        /// </summary>
        /// <param name="commandData">External command data</param>
        /// <param name="message">Error message</param>
        /// <param name="elements">Elements</param>
        /// <returns>Result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The result starts as Failed, so any path that never reaches the success assignment
            // reports failure.
            var result = Result.Failed;
            try
            {
                var statParams = new ModPlusConnector();
                // The start is reported before the container is built, so it is counted even when
                // building fails; the outer catch covers failures here.
                Statistic.SendCommandStarting(statParams);

                try
                {
                    // The container is rebuilt on every run, so resolved objects always receive
                    // the UIApplication of the current call.
                    var modelFactory = CreateInjections(commandData.Application);

                    var mw = modelFactory.Get<MainWindow>();
                    // ShowModal blocks until the window closes, and the result becomes Succeeded
                    // however the user left the dialog.
                    ModPlus.ShowModal(mw);

                    result = Result.Succeeded;
                }
                catch (System.Exception exception)
                {
                    ExceptionBox.Show(exception);
                    result = Result.Failed;
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
                result = Result.Failed;
            }

            return result;
        }

        private static ModPlusAPI.Services.ModelsFactory CreateInjections(UIApplication uiApplication)
        {
            DiContainer = new Container();
            // With auto-verification off, the container is not checked as a whole on first
            // resolve, so a broken registration surfaces only when that type is requested.
            DiContainer.Options.EnableAutoVerification = false;

            DiContainerExtensions.AddServices(DiContainer);

            // Singleton gives one connector instance per container, and so per command run.
            DiContainer.Register<ModPlusConnector>(Lifestyle.Singleton);

            // Registrations without a lifestyle use the container's default, transient, so each
            // resolve creates a new instance.
            DiContainer.Register<MainWindow>();
            DiContainer.Register<MainContext>();

            DiContainer.Register<CopyRuleSet>();
            DiContainer.Register<ParameterCopyRule>();
            DiContainer.Register<CompositeParameterCopyRule>();
            DiContainer.Register<ArithmeticParameterCopyRule>();

            DiContainer.Register<ViewModels.ProcessVariants.SelfCopyProcessVariant>();
            DiContainer.Register<ViewModels.ProcessVariants.SourceToTargetsCopyProcessVariant>();
            DiContainer.Register<ViewModels.ProcessVariants.HostToChildrenCopyProcessVariant>();
            DiContainer.Register<ViewModels.ProcessVariants.ParentToNestedFamilyCopyProcessVariant>();
            DiContainer.Register<ViewModels.ProcessVariants.GroupToChildrenCopyProcessVariant>();

            DiContainer.Register<RenbeRia.Utils.ElementApplyFilter>();

            DiContainer.Register<ProcessVariantsFactory>();

            DiContainer.Register<RevitSelectionService>();
            DiContainer.Register<CopyParametersValuesService>();
            DiContainer.Register<ElementsSelectionService>();

            // The delegate captures the UIApplication passed to this call and returns that same
            // object for every resolve.
            DiContainer.Register(() => uiApplication, Lifestyle.Singleton);

            return DiContainerExtensions.AddModelFactory(DiContainer);
        }
    }

    /// <summary>
    /// Command availability
    /// </summary>
    public class CommandAvailability : IExternalCommandAvailability
    {
        /// <summary>
        /// Проверяет, доступно ли отображение команды при текущих условиях
        /// </summary>
        /// <param name="applicationData">applicationData.</param>
        /// <param name="selectedCategories">selectedCategories.</param>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Availability is delegated entirely to the library's default check, with fixed flags.
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, true, true);
        }
    }
}
