using System;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI.Windows.Helpers;
using ModPlusAPI;
using ModPlusStyle;
using mprCommands.Contexts;
using mprCommands.Models;

namespace mprCommands.UI
{
    /// <summary>
    /// Interaction logic for BuiltInModeControl.xaml
    /// </summary>
    public partial class BuiltInModeControl
    {
        private InlineAutoCompleter _completer;

        /// <summary>
        /// Applies the current style and language to local resources, then follows theme changes.
        /// </summary>
        public BuiltInModeControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // The subscription is never removed, so the static event keeps this control alive.
            RenbeRia.ModPlus.ThemeChanged += ModPlusOnThemeChanged;
            // The completer is made on each load (it reads the box's text again) and unhooked on each unload.
            Loaded += (_, _) => _completer = new InlineAutoCompleter(
                SearchBox, () => ((BuiltInModeContext)DataContext).Commands.OfType<CommandInfo>());
            Unloaded += (_, _) => _completer.Detach();
        }

        /// <summary>
        /// Up/Down move the suggestion, Escape restores the typed text, Enter starts the suggested command
        /// (or the one whose name was typed in full) as the panel does.
        /// </summary>
        private void SearchBoxOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var command = _completer.HasActiveCompletion ? _completer.SuggestedCommand : _completer.FindExactMatch();
                PanelModeContext.StartCommand(command);
                e.Handled = command != null;
                return;
            }

            e.Handled = e.Key switch
            {
                Key.Up => _completer.MoveSuggestion(-1),
                Key.Down => _completer.MoveSuggestion(1),
                Key.Escape => _completer.CancelSuggestion(),
                _ => false
            };
        }

        private void ModPlusOnThemeChanged(object sender, EventArgs e)
        {
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }
    }
}
