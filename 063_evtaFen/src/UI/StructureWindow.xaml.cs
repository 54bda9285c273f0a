/*
 * Backs a Revit structure window whose layer buttons let the user enter a value for the material
 * parameter named in the settings. Each click resolves the layer's material in the document,
 * prompts with the value already held in the shared context's Materials map, and stores a
 * non-empty answer back there. After storing, every TypeStructureWrapper in the context rebuilds
 * its data from the settings and the updated map, so all types using that material see the new
 * value.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using evtaFen.Model;

namespace evtaFen.UI;

/// <summary>
/// Логика взаимодействия для StructureWindow.xaml
/// </summary>
public partial class StructureWindow : ModPlusWindow
{
    /// <summary>
    /// Document used to resolve layer material ids into Material elements.
    /// </summary>
    private readonly Document _doc;

    public StructureWindow(Document doc)
    {
        InitializeComponent();
        _doc = doc;

        Title = Language.GetPluginLocalName(new ModPlusConnector());
    }

    private void Close_OnClick(object sender, RoutedEventArgs e) => Close();

    private async void SetMaterialParameterClick(object sender, RoutedEventArgs e)
    {
        // The clicked button's DataContext supplies the layer and the window's DataContext the
        // shared context; any other binding ends the handler silently.
        if (sender is not Button { DataContext: LayerWrapper layer } ||
            DataContext is not StructureContext context)
            return;

        var materialNameParameter = context.Configuration.SettingsContext.MaterialNameParameter;
        var materialName = layer.MaterialName;
        var el = _doc.GetElement(layer.MaterialId);
        // A layer whose id resolves to no Material gets a message naming its function, and no
        // prompt.
        if (el is not Material material)
        {
            await DialogManager.ShowMessageAsync(
                this,
                Language.GetItem("msg8"),
                string.Format(Language.GetItem("msg9"), layer.FunctionName),
                MessageDialogStyle.Affirmative,
                new MetroDialogSettings { AffirmativeButtonText = Language.GetCommonItem("ok") });

            return;
        }

        // Looked up now but only checked after input, so a missing or read-only parameter is
        // reported only when the user actually submits a value.
        var param = material.LookupParameter(materialNameParameter);

        var result = await DialogManager.ShowInputAsync(
            this,
            Language.GetItem("msg10"),
            string.Format(Language.GetItem("msg11"), materialNameParameter, materialName),
            new MetroDialogSettings
            {
                AffirmativeButtonText = Language.GetCommonItem("ok"),
                NegativeButtonText = Language.GetCommonItem("cancel"),
                DefaultText = context.Materials[layer.MaterialId]
            });

        // Cancel or an empty answer leaves the map and every type unchanged.
        if (!string.IsNullOrEmpty(result))
        {
            if (param is null ||
                param.IsReadOnly)
            {
                await DialogManager.ShowMessageAsync(
                    this,
                    Language.GetCommonItem("error"),
                    string.Format(Language.GetItem("msg12"), materialNameParameter),
                    MessageDialogStyle.Affirmative,
                    new MetroDialogSettings
                        { AffirmativeButtonText = Language.GetCommonItem("ok") });

                return;
            }

            // Keyed by material id, so every layer sharing this material takes the same value.
            context.Materials[layer.MaterialId] = result;

            foreach (var type in context.Types.OfType<TypeStructureWrapper>())
            {
                type.BuildData(context.Configuration.SettingsContext, context.Materials);
            }
        }
    }
}
