namespace mprSplitRebar.Contexts
{
    using System.Collections.Generic;
    using SplitMethod;

    /// <summary>
    /// Split method context
    /// </summary>
    public class SplitMethodContext : ModPlusAPI.Mvvm.ObservableObject
    {
        private BaseSplitMethod _splitMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitMethodContext"/> class.
        /// </summary>
        public SplitMethodContext()
        {
            // The list order is the persisted index stored under "SplitMethod". Reordering the
            // entries changes which method a saved value selects.
            List<BaseSplitMethod> methods =
            [
                new MaxLengthSplitMethod(),
                new ExactLengthSplitMethod(),
                new NumberSplitMethod()
            ];

            Methods = methods;
            // The saved index defaults to 0, which is the maximum-length method, and is used
            // without a range check.
            SplitMethod = Methods[Command.UserConfigFileUtils.GetValue(0, "SplitMethod")];
        }

        /// <summary>
        /// Gets methods
        /// </summary>
        public List<BaseSplitMethod> Methods { get; }

        /// <summary>
        /// Gets or sets split method
        /// </summary>
        public BaseSplitMethod SplitMethod
        {
            get => _splitMethod;
            set
            {
                // Reference equality is enough here, because every candidate instance comes from
                // Methods.
                if (_splitMethod == value)
                    return;
                _splitMethod = value;
                OnPropertyChanged();
                // IndexOf works only for instances held in Methods, so callers must assign an
                // element of that list.
                Command.UserConfigFileUtils.SetValue(Methods.IndexOf(value), "SplitMethod");
            }
        }
    }
}
