/*
 * Runs the plugin's Revit command by reporting the start to statistics, building a fresh
 * SimpleInjector container with the window, view models, copy rules, process variants and
 * services, and then resolving the main window through the returned model factory and showing it
 * modally. An exception from either stage is shown in an exception box and reported to Revit as a
 * failed result. The container is stored in a public static property and is replaced on each run.
 */
namespace mprCopyParameterValues
{
    using System.Windows;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using RenbeRia.Utils;
    using Services;
    using SimpleInjector;
    using View;
    using ViewModels;
    using ViewModels.CopyRules;
    using ViewModels.ProcessVariants;

    /// <summary>
    /// Основной класс модуля
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Данные для DI
        /// </summary>
        public static Container DiContainer { get; private set; }

        /// <summary>
        /// Выполняет внешнюю команду
        /// </summary>
        /// <param name="commandData">Данные</param>
        /// <param name="message">Сообщение</param>
        /// <param name="elements">Выбранные элементы</param>
        /// <returns>Результат выполнения</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The outer try covers the statistics call and the application lookup, which run
            // before the inner try.
            try
            {
                Statistic.SendCommandStarting(new ModPlusConnector());

                var uiapp = commandData.Application;

                try
                {
                    // A new container is built on every command run, so DiContainer always refers
                    // to the one from the latest run.
                    var factory = CreateInjections(uiapp);

                    var mainWindowView = factory.Get<MainWindow>();
                    ModPlus.ShowModal(mainWindowView);
                    // Succeeded is returned once the modal call returns, whatever the user did in
                    // the window.
                    return Result.Succeeded;
                }
                catch (System.Exception exception)
                {
                    ExceptionBox.Show(exception);
                    return Result.Failed;
                }
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }

        private static ModelsFactory CreateInjections(UIApplication uiApplication)
        {
            // With auto verification off, SimpleInjector does not verify registrations on first
            // resolve, so a broken registration fails only when that type is actually resolved.
            DiContainer = new Container();

            // For fast execute
            DiContainer.Options.EnableAutoVerification = false;

            DiContainer.AddServices();

            // Singleton means one connector instance per container, shared by every consumer.
            DiContainer.Register<ModPlusConnector>(Lifestyle.Singleton);

            // Registrations without a lifestyle use SimpleInjector's transient default, so each
            // resolve creates a new instance.
            DiContainer.Register<MainWindow>();
            DiContainer.Register<MainContext>();
            DiContainer.Register<CopyRuleSet>();
            DiContainer.Register<ParameterCopyRule>();
            DiContainer.Register<CompositeParameterCopyRule>();
            DiContainer.Register<ArithmeticParameterCopyRule>();

            DiContainer.Register<SelfCopyProcessVariant>();
            DiContainer.Register<SourceToTargetsCopyProcessVariant>();
            DiContainer.Register<HostToChildrenCopyProcessVariant>();
            DiContainer.Register<ParentToNestedFamilyCopyProcessVariant>();
            DiContainer.Register<GroupToChildrenCopyProcessVariant>();

            DiContainer.Register<ElementApplyFilter>();

            DiContainer.Register<ProcessVariantsFactory>();
            DiContainer.Register<RevitSelectionService>();
            DiContainer.Register<CopyParametersValuesService>();
            DiContainer.Register<ElementsSelectionService>();

            // The delegate returns the UIApplication passed to this run, and every component that
            // needs it receives that same object.
            DiContainer.Register(() => uiApplication, Lifestyle.Singleton);
            return DiContainer.AddModelFactory();
        }
    }
}
