/*
 * Gives each tab part context a back reference to the main context and a shared command that
 * selects one room in the Revit UI and brings it into view.
 */
namespace dorsaNix.Contexts.Parts
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using Models;
    using Utils;

    internal abstract class BasePartContext : ObservableObject
    {
        protected BasePartContext(MainContext mainContext)
        {
            MainContext = mainContext;
        }

        public MainContext MainContext { get; }

        /// <summary>
        /// Selection and ShowElements both use a one-item id list. Any exception is shown in the
        /// exception box as a UserException built from its message, not rethrown.
        /// </summary>
        public ICommand ShowRoomCommand => new RelayCommand<RoomWrapperLight>(room =>
        {
            try
            {
                var ids = new List<ElementId> {room.Id};
                RevitInterop.UiDocument.Selection.SetElementIds(ids);
                RevitInterop.UiDocument.ShowElements(ids);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(new UserException(exception.Message, true, false));
            }
        });
    }
}
