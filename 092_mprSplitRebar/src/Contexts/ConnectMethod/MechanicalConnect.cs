namespace mprSplitRebar.Contexts.ConnectMethod
{
    using System.Collections.Generic;
    using System.Linq;
    using ModPlusAPI;

    /// <summary>
    /// Mechanical connect
    /// </summary>
    public class MechanicalConnect : BaseConnectMethod
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MechanicalConnect"/> class.
        /// </summary>
        /// <param name="couplers">Coupler names</param>
        public MechanicalConnect(List<string> couplers)
        {
            // The saved coupler is read before being reassigned, because the setter overwrites the
            // stored value.
            Couplers = couplers;
            string saved = Coupler;
            // A saved coupler that is missing from the document falls back to the first name, and
            // that name is persisted. The collector gives an empty name when the document has no
            // coupler, so the list is never empty.
            Coupler = Couplers.FirstOrDefault(c => c == saved) ?? Couplers.First();
        }

        /// <inheritdoc />
        public override string DisplayName => Language.GetItem("cmn2");

        /// <summary>
        /// Gets couplers
        /// </summary>
        public List<string> Couplers { get; }

        /// <summary>
        /// Gets or sets coupler
        /// </summary>
        public string Coupler
        {
            // The getter reads configuration directly, so the value reflects the last write from
            // any instance.
            get => Command.UserConfigFileUtils.GetValue("MechanicalConnectCoupler");
            set
            {
                Command.UserConfigFileUtils.SetValue(value, "MechanicalConnectCoupler");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating copy shared parameter values to couplers
        /// </summary>
        public bool CopySharedParameterValuesToCouplers
        {
            // The default is false. This setter persists the value without raising a change
            // notification.
            get => Command.UserConfigFileUtils.GetValue(false, "MechanicalConnectCopySharedParameterValuesToCouplers");
            set => Command.UserConfigFileUtils.SetValue(value, "MechanicalConnectCopySharedParameterValuesToCouplers");
        }
    }
}
