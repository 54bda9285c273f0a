/*
 * Wraps a Revit link instance as a tree item. Its command selects that instance in the active UI
 * document and shows it in the view, with both calls run through SafeExecute.Execute.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace mprVisibility.Models
{
    internal class LinkInstanceWrapper : BaseVisElement
    {
        public LinkInstanceWrapper(RevitLinkInstance revitLinkInstance, string name)
            : base(revitLinkInstance, name)
        {
        }

        /// <summary>
        /// A new RelayCommand is created on every read of this property.
        /// </summary>
        public ICommand ShowMeCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() =>
            {
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>(1) { Id });
                ModPlus.UiApplication.ActiveUIDocument.ShowElements(Id);
            });
        });
    }
}
