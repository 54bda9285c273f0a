/*
 * User control for editing category lists. The constructor applies the ModPlus window style and
 * language providers to the control's own resources. It then waits for Loaded to tell its
 * CategoriesListEditViewModel which plugin hosts it, taken from the assembly name of the
 * containing window.
 */
using System.Windows;
using System.Windows.Controls;
using RenbeRia.ViewModels;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;

// ReSharper disable StringLiteralTypo
namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Interaction logic for CategoriesListEdit.xaml
    /// </summary>
    public sealed partial class CategoriesListEdit
    {
        /// <summary>
        /// Пользовательский контроль для редактирования списков категорий
        /// </summary>
        public CategoriesListEdit()
        {
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only once loaded are the host window and the inherited DataContext available. If
            // either is missing, or the context is another type, RelatedPlugin is left unchanged.
            if (Window.GetWindow(this) is { } win &&
                DataContext is CategoriesListEditViewModel viewModel)
            {
                var relatedPluginName = win.GetType().Assembly.GetName().Name;
                // Keeps only the text before the first underscore, so an assembly named "Abc_2022"
                // gives "Abc".
                if (relatedPluginName.Contains("_"))
                    relatedPluginName = relatedPluginName.Split('_')[0];
                viewModel.RelatedPlugin = relatedPluginName;
            }
        }
    }
}
