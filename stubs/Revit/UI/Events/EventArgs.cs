// Stand-in of the Revit API for running the add-ins here: the arguments of the user-interface events.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View previousActiveView, View currentActiveView, RevitAPIEventStatus status)
        {
            Document = document;
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
            Status = status;
        }

        public Document Document { get; }

        public View PreviousActiveView { get; }

        public View CurrentActiveView { get; }

        public RevitAPIEventStatus Status { get; }
    }

    public class ViewActivatingEventArgs : EventArgs
    {
        internal ViewActivatingEventArgs(Document document, View currentActiveView, View newActiveView)
        {
            Document = document;
            CurrentActiveView = currentActiveView;
            NewActiveView = newActiveView;
        }

        public Document Document { get; }

        public View CurrentActiveView { get; }

        public View NewActiveView { get; }
    }

    public class IdlingEventArgs : EventArgs
    {
        internal bool RaiseWithoutDelay { get; private set; }

        /// <summary>
        /// Only sets a flag here, and RaiseIdling ignores it; in Revit the request keeps Idling
        /// raised without waiting.
        /// </summary>
        public void SetRaiseWithoutDelay() => RaiseWithoutDelay = true;
    }

    /// <summary>A dialog about to show; a handler may answer it in place of the user.</summary>
    public class DialogBoxShowingEventArgs : EventArgs
    {
        public DialogBoxShowingEventArgs(string dialogId) => DialogId = dialogId;

        public string DialogId { get; }

        internal int? OverriddenResult { get; private set; }

        /// <summary>
        /// Always returns true here, while in Revit the result tells whether the override was
        /// accepted.
        /// </summary>
        public bool OverrideResult(int resultCode)
        {
            OverriddenResult = resultCode;
            return true;
        }
    }

    public class MessageBoxShowingEventArgs : DialogBoxShowingEventArgs
    {
        public MessageBoxShowingEventArgs(string dialogId, string message, int dialogType) : base(dialogId)
        {
            Message = message;
            DialogType = dialogType;
        }

        public string Message { get; }

        public int DialogType { get; }
    }

    public class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        public TaskDialogShowingEventArgs(string dialogId, string message) : base(dialogId) => Message = message;

        public string Message { get; }
    }

    public class ThemeChangedEventArgs : EventArgs
    {
    }

    public class ApplicationClosingEventArgs : EventArgs
    {
    }

}
