namespace mprSplitRebar.Contexts.ConnectMethod
{
    using System.Collections.Generic;
    using System.Linq;
    using Enums;
    using ModPlusAPI;

    /// <summary>
    /// Curved rods connect method
    /// </summary>
    public class CurvedRodsConnectMethod : BaseConnectMethod
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurvedRodsConnectMethod"/> class.
        /// </summary>
        /// <param name="rebarShapeNames">Rebar shape names</param>
        public CurvedRodsConnectMethod(List<string> rebarShapeNames)
        {
            // The saved name is read before the setter runs, because the assignment below
            // overwrites it in configuration.
            RebarShapeNames = rebarShapeNames;
            string saved = RebarShapeName;
            // A saved shape that still exists in the document is kept. Otherwise the first shape
            // is used and saved. The collector gives an empty name (Revit picks the shape) when the
            // document has no such shape, so the list is never empty.
            RebarShapeName = RebarShapeNames.FirstOrDefault(c => c == saved) ?? RebarShapeNames.First();
        }

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("cmn4");

        /// <summary>
        /// Gets or sets overlap length
        /// </summary>
        public int OverlapLength
        {
            // The default is 400. This key is separate from the overlap method's key, so the two
            // overlap lengths are kept independently.
            get => Command.UserConfigFileUtils.GetValue(400, "CurvedRodsConnectMethodOverlapLength");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "CurvedRodsConnectMethodOverlapLength");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets bend indent
        /// </summary>
        public int BendIndent
        {
            // The default indent is 0 when nothing is saved.
            get => Command.UserConfigFileUtils.GetValue(0, "CurvedRodsConnectMethodBendIndent");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "CurvedRodsConnectMethodBendIndent");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets bend length
        /// </summary>
        public int BendLength
        {
            // The default bend length is 200 when nothing is saved.
            get => Command.UserConfigFileUtils.GetValue(200, "CurvedRodsConnectMethodBendLength");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "CurvedRodsConnectMethodBendLength");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets bend direction
        /// </summary>
        public BendDirection BendDirection
        {
            // The default is Up. The enum value is persisted, so renaming or reordering
            // BendDirection members affects saved settings.
            get => Command.UserConfigFileUtils.GetValue(BendDirection.Up, "CurvedRodsConnectMethodBendDirection");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "CurvedRodsConnectMethodBendDirection");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets rebar shape names
        /// </summary>
        public List<string> RebarShapeNames { get; }

        /// <summary>
        /// Gets or sets rebar shape name
        /// </summary>
        public string RebarShapeName
        {
            // No default is passed here, so what this returns before anything is saved depends on
            // the configuration utility. The constructor replaces any value that is not in
            // RebarShapeNames.
            get => Command.UserConfigFileUtils.GetValue("CurvedRodsConnectMethodRebarShapeName");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "CurvedRodsConnectMethodRebarShapeName");
                OnPropertyChanged();
            }
        }
    }
}
