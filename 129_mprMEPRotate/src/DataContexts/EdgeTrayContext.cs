/*
 * View model for the edge-tray window. It keeps the service and the curve list passed to its
 * constructor. Its two rotate commands call the same service method on that same list and differ
 * only in the clockwise flag. Accept is enabled only while the service reports
 * IsActiveAcceptButton.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprMEPRotate.Services;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace mprMEPRotate.DataContexts
{
    public class EdgeTrayContext
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly EdgeTrayService _edgeTrayService;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly List<MEPCurve> _mepCurves;

        public EdgeTrayContext(EdgeTrayService edgeTrayService, List<MEPCurve> mepCurves)
        {
            _edgeTrayService = edgeTrayService;
            _mepCurves = mepCurves;
        }

        public ICommand RotateToEdgeClockwiseMepCurveCommand => new RelayCommand(
            () => _edgeTrayService.ProcessRotateToEdgeMepCurve(_mepCurves, true));

        public ICommand RotateToEdgeAntiClockwiseMepCurveCommand => new RelayCommand(
            () => _edgeTrayService.ProcessRotateToEdgeMepCurve(_mepCurves, false));

        public ICommand AcceptCommand => new RelayCommand<Window>(
            win =>
            {
                // A true DialogResult closes the window and makes ShowModal return true.
                win.DialogResult = true;
            }, _ => _edgeTrayService.IsActiveAcceptButton);
    }
}
