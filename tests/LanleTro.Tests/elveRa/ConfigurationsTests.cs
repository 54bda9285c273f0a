namespace LanleTro.Tests.elveRa
{
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using global::elveRa;
    using global::elveRa.Models.States;
    using global::elveRa.ViewModels;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Contexts;
    using ModPlusAPI.Contexts.Internal;
    using ModPlusAPI.IO;
    using ModPlusAPI.Services;
    using Xunit;

    /// <summary>
    /// The add-in's configurations have a description, so its add and rename commands show the name and description
    /// dialog (WPF, which can't open here) over its context. The window's context takes the window (its base class
    /// does), so the test gives it the members that the add and rename read; it types into the dialog's context as
    /// its boxes do, and the context's Accept hands the name and description on as the commands' callbacks do.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ConfigurationsTests
    {
        [Fact]
        public void ConfigurationIsAddedAndRenamedWithTheTypedNameAndDescription()
        {
            var context = (MainContext)RuntimeHelpers.GetUninitializedObject(typeof(MainContext));
            void Set(System.Type type, string field, object value) =>
                type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, value);
            Set(typeof(ConfigurationsContextCore<StatesStorageItem>), "<Configurations>k__BackingField", new ObservableCollection<StatesStorageItem>());
            Set(typeof(ConfigurationsContextCore<StatesStorageItem>), "<UserConfigFileUtils>k__BackingField", new UserConfigFileUtils(ModPlusConnector.Instance));
            Set(typeof(ConfigurationsContextCore<StatesStorageItem>), "_ordinalStringComparer", new OrdinalStringComparer());
            Set(typeof(ConfigurationsContext<StatesStorageItem>), "<StorageFile>k__BackingField", new OrgSettingsService(ModPlusConnector.Instance));

            var add = new ConfigurationNameAndDescriptionContext(
                result => context.AddNewConfiguration(result.Name, result.Description), () => { }, string.Empty, string.Empty);
            add.Name = "Facades";
            add.Description = "Elevations of the facades";
            add.AcceptCommand.Execute(null);

            var configuration = Assert.Single(context.Configurations);
            Assert.Same(configuration, context.Configuration);
            Assert.Equal(("Facades", "Elevations of the facades"), (configuration.Name, configuration.Description));

            var rename = new ConfigurationNameAndDescriptionContext(
                result => context.RenameConfiguration(result.Name, result.Description), () => { }, configuration.Name, configuration.Description);
            rename.Name = "Plans";
            rename.Description = "Tags of the plans";
            rename.AcceptCommand.Execute(null);

            Assert.Equal(("Plans", "Tags of the plans"), (configuration.Name, configuration.Description));
        }

        [Fact]
        public void DimensionStateIsSavedWhenTheDocumentHasNoDimensionTypes()
        {
            var doc = new Autodesk.Revit.DB.Document(new Autodesk.Revit.ApplicationServices.Application());

            var state = new global::elveRa.ViewModels.Configurations.DimensionConfiguration("Dimensions", doc).GetState();

            Assert.Equal(string.Empty, Assert.IsType<DimensionConfigurationState>(state).SelectedElementType);
        }
    }
}
