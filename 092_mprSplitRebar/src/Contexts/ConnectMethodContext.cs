/*
 * Builds the four connection methods, two of them filled with coupler and shape names collected
 * from the active Revit document, then restores the selected one from a saved list index.
 * Selecting a method saves its index back, so the stored number refers to a position in this list
 * and the list order must stay the same.
 */
namespace mprSplitRebar.Contexts
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.UI;
    using ConnectMethod;
    using Services;

    /// <summary>
    /// Connect method context
    /// </summary>
    public class ConnectMethodContext : ModPlusAPI.Mvvm.ObservableObject
    {
        private BaseConnectMethod _connectMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectMethodContext"/> class.
        /// </summary>
        /// <param name="uiApplication">Revit API UI Application</param>
        public ConnectMethodContext(UIApplication uiApplication)
        {
            List<BaseConnectMethod> methods =
            [
                new ButtConnectMethod(),
                new MechanicalConnect(ElementCollectorService.GetCouplerNames(uiApplication.ActiveUIDocument.Document).ToList()),
                new OverlapConnectMethod(),
                new CurvedRodsConnectMethod(ElementCollectorService.GetBottleRebarShapeNames(uiApplication.ActiveUIDocument.Document).ToList())
            ];

            // Methods must be set before ConnectMethod, because the setter looks up the value's
            // index in this list to save it.
            Methods = methods;
            ConnectMethod = Methods[Command.UserConfigFileUtils.GetValue(0, "ConnectMethod")];
        }

        /// <summary>
        /// Gets methods
        /// </summary>
        public List<BaseConnectMethod> Methods { get; }

        /// <summary>
        /// Gets or sets connect method
        /// </summary>
        public BaseConnectMethod ConnectMethod
        {
            get => _connectMethod;
            set
            {
                // Returning on an unchanged value avoids a needless change notification and config
                // write.
                if (_connectMethod == value) return;
                _connectMethod = value;
                OnPropertyChanged();
                Command.UserConfigFileUtils.SetValue(Methods.IndexOf(value), "ConnectMethod");
            }
        }
    }
}
