/*
 * Reads parameter values from the active graphical view, allowed only when the current
 * configuration's selection mode is View or SelectedViews; the view's wrapper is kept between
 * calls and rebuilt when the active view changes.
 */
using System;
using RenbeRia;
using Autodesk.Revit.DB;
using belviRex.Models.Wrappers;
using ModPlusAPI;
using belviRex.Enums;
using belviRex.Models;

namespace belviRex.Services
{
    /// <summary>Чтение ссылок для записи из текущего вида, после подтверждения выбора области применения.</summary>
    internal sealed class CurrentViewParameterReader
    {
        private ElementId _viewId;
        private ElementWrapper _view;

        public string GetParameterValue(string parameterIdentifier)
        {
            var view = GetCurrentView();
            // Rebuilds the wrapper on first use or when the active view id differs from the cached
            // one.
            if (_view == null || !object.Equals(_viewId, view.Id))
            {
                _viewId = view.Id;
                _view = new ElementWrapper(view);
            }

            // A null value throws err122 naming the view and the parameter identifier.
            return _view.GetParameterValue(parameterIdentifier, asValueString: false)
                   ?? throw new Exception(string.Format(Language.GetItem("err122"), view.Name, parameterIdentifier));
        }

        /// <summary>
        /// Throws err121 both when the mode is not allowed, including when there is no current
        /// configuration, and when there is no active graphical view.
        /// </summary>
        private static Autodesk.Revit.DB.View GetCurrentView()
        {
            var mode = Interop.CurrentConfiguration?.SelectionMode;
            if (mode is not (SelectionMode.View or SelectionMode.SelectedViews))
            {
                throw new Exception(Language.GetItem("err121"));
            }

            return ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView
                   ?? throw new Exception(Language.GetItem("err121"));
        }
    }
}
