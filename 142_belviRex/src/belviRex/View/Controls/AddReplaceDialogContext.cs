/*
 * Wraps three caller-supplied callbacks as bindable commands, so a dialog view can trigger
 * replace, add or cancel; choosing between them is left to the user and the caller.
 */
using System;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace belviRex.View.Controls
{
    internal class AddReplaceDialogContext
    {
        public AddReplaceDialogContext(
            Action replaceAction,
            Action addAction,
            Action cancelAction)
        {
            ReplaceCommand = new RelayCommand(replaceAction);
            AddCommand = new RelayCommand(addAction);
            CancelCommand = new RelayCommand(cancelAction);
        }

        public ICommand ReplaceCommand { get; }

        public ICommand AddCommand { get; }

        public ICommand CancelCommand { get; }
    }
}
