/*
 * Tree item for one placed Revit link instance, with a command that selects it and brings it into
 * view in the active document.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using RenbeRia;

namespace mprVisibility.Models
{
    internal class LinkInstanceWrapper : BaseVisElement
    {
        public LinkInstanceWrapper(RevitLinkInstance revitLinkInstance, string name)
            : base(revitLinkInstance, name)
        {
        }

        public System.Windows.Input.ICommand ShowMeCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            var selection = ModPlus.UiApplication.ActiveUIDocument.Selection;
            // The current selection is replaced by this one element before it is shown.
            selection.SetElementIds(new List<ElementId> { Id });
            ModPlus.UiApplication.ActiveUIDocument.ShowElements(Id);
        }));
    }
}
