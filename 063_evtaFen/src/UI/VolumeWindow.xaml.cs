/*
 * Code-behind for the volume window, which keeps the active Revit document and takes its title
 * from the plugin's localized name. Its main handler lets the user set the material-name text for
 * the layer behind the clicked button. It resolves the layer's material, prompts with the value
 * currently held in the context's Materials map, and checks that the material has a writable
 * parameter with the configured name. It then stores the text in that map and rebuilds every
 * volume type wrapper with it. The two failure cases are reported in dialogs rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using evtaFen.Enum;
using evtaFen.Model;
using evtaFen.Services;
using evtaFen.Utils;
using ModPlusAPI;

namespace evtaFen.UI
{
    /// <summary>
    /// Логика взаимодействия для VolumeWindow.xaml
    /// </summary>
    public partial class VolumeWindow
    {
        private readonly Document _doc;

        /// <summary>
        /// Инициализация окна
        /// </summary>
        /// <param name="doc">Активный документ</param>
        public VolumeWindow(Document doc)
        {
            InitializeComponent();
            _doc = doc;
            Title = ModPlusAPI.Language.GetPluginLocalName(new ModPlusConnector().Name);
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void SetMaterialParameterClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext supplies the layer and the window's DataContext supplies
            // the VolumeContext. The handler quietly returns if either is missing.
            if (!(sender is Button { DataContext: LayerWrapper layer } b) || DataContext is not VolumeContext context)
                return;
            var materialNameParameter = context.Configuration.VolumeSettingsContext.MaterialNameParameter;
            var materialName = layer.MaterialName;
            var materialX = _doc.GetElement(layer.MaterialId);
            // A layer whose material id resolves to no Material, such as InvalidElementId, gets an
            // informational dialog naming the layer function, and the handler stops there.
            if (materialX is not Material material)
            {
                await DialogManager.ShowMessageAsync(
                    this,
                    ModPlusAPI.Language.GetItem("msg8"),
                    string.Format(ModPlusAPI.Language.GetItem("msg9"), layer.FunctionName),
                    MessageDialogStyle.Affirmative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("ok")
                    });
                return;
            }

            var param = material.LookupParameter(materialNameParameter);
            // The prompt's default is read straight from context.Materials, so the map must
            // already hold an entry for this material id.
            var result = await DialogManager.ShowInputAsync(
                this,
                ModPlusAPI.Language.GetItem("msg10"),
                string.Format(ModPlusAPI.Language.GetItem("msg11"), materialNameParameter, materialName),
                new MetroDialogSettings
                {
                    AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("ok"),
                    NegativeButtonText = ModPlusAPI.Language.GetCommonItem("cancel"),
                    DefaultText = context.Materials[layer.MaterialId]
                });
            // Null or empty input changes nothing.
            if (!string.IsNullOrEmpty(result))
            {
                // The parameter is checked only after the user has entered text. A missing or
                // read-only parameter aborts without storing anything.
                if (param == null || param.IsReadOnly)
                {
                    await DialogManager.ShowMessageAsync(
                        this,
                        ModPlusAPI.Language.GetCommonItem("error"),
                        string.Format(ModPlusAPI.Language.GetItem("msg12"), materialNameParameter),
                        MessageDialogStyle.Affirmative,
                        new MetroDialogSettings
                        {
                            AffirmativeButtonText = ModPlusAPI.Language.GetCommonItem("ok")
                        });
                    return;
                }

                // Once the map is updated, only the entries in Types that are TypeVolumeWrapper
                // are rebuilt, each using the volume settings and the updated map.
                context.Materials[layer.MaterialId] = result;
                foreach (var type in context.Types.OfType<TypeVolumeWrapper>())
                {
                    type.BuildData(context.Configuration.VolumeSettingsContext, context.Materials, null);
                }
            }
        }
    }
}
