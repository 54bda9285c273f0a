/*
 * Part context with no content: it supplies a display name, returns no control, and its overrides
 * for view, document, selection, refresh and theme notifications do nothing.
 */
using Autodesk.Revit.DB.Events;
using ModPlusAPI;
using System.Windows.Controls;

namespace mprVisibility.Contexts
{
    internal class EmptyPartContext : BasePartContext
    {
        public override string Name => "EmptyPartContext";

        public override string DisplayName => Language.GetItem("t46");

        /// <summary>
        /// Null means there is no user control to host for this context.
        /// </summary>
        public override UserControl Control => null;

        public override void OnViewChanged(bool docChanged, bool viewTypeChanged)
        {
        }
        
        public override void OnDocumentModified(DocumentChangedEventArgs e, bool hasEmptyElement, bool viewTemplateChanged)
        {
        }
        
        public override void OnPartContextSelected()
        {
        }
        
        public override void Refresh()
        {
        }
        
        public override void ChangeTheme()
        {
        }
    }
}
