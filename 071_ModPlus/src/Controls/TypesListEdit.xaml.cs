/*
 * Styles and localizes its resources when constructed. Once loaded, it tells its
 * TypesListEditContext the name of the plugin that hosts it, taken from the host window's assembly
 * name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;

namespace ModPlus.Controls
{
    using ModPlusAPI;

    /// <summary>
    /// Interaction logic for TypesListEdit.xaml
    /// </summary>
    public sealed partial class TypesListEdit
    {
        public TypesListEdit()
        {
            InitializeComponent();
            
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Does nothing if, at load time, the control has no window or its DataContext is not a
            // TypesListEditContext.
            if (window is not null 
                && DataContext is TypesListEditContext dataContext)
            {
                var name = window.GetType().Assembly.GetName().Name;
                // Keeps only the text before the first underscore, so an assembly named "Abc_Def"
                // gives "Abc".
                if (name!.Contains("_")) 
                    name = name.Split('_')[0];
                dataContext.RelatedPlugin = name;
            }
        }
    }
}
