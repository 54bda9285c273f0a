namespace mprContextFilter.View
{
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for ContextMode.xaml
    /// </summary>
    public partial class ContextMode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMode"/> class.
        /// </summary>
        public ContextMode()
        {
            InitializeComponent();
            // The style and the language provider are applied to this control's own resources,
            // because it is hosted in a popup rather than a ModPlus window.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
