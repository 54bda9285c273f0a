/*
 * A WPF user control whose constructor loads its XAML, applies the ModPlus style and attaches
 * language providers to its resources. It is paired with a dialog context that turns three
 * caller-supplied actions into bindable replace, add and cancel commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows.Helpers;

namespace belviRex.View.Controls
{
    /// <summary>
    /// Элемент для замены или добавления значения параметра
    /// </summary>
    public partial class AddReplaceControl
    {
        /// <summary>
        /// Инициализация нового экземпляра элемента управления
        /// </summary>
        public AddReplaceControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // Registers a second provider under the "LangCommon" key, next to the default one
            // added on the previous line.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }

    internal class AddReplaceDialogContext
    {
        public AddReplaceDialogContext(Action replaceAction, Action addAction, Action cancelAction)
        {
            // Each delegate is bound through its Invoke method group, so a null action throws here
            // at construction rather than when the command runs.
            ReplaceCommand = new RelayCommand(replaceAction.Invoke, null);
            AddCommand = new RelayCommand(addAction.Invoke, null);
            CancelCommand = new RelayCommand(cancelAction.Invoke, null);
        }

        public ICommand ReplaceCommand { get; }
        public ICommand AddCommand { get; }
        public ICommand CancelCommand { get; }
    }
}
