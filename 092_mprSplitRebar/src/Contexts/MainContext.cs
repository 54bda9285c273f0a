namespace mprSplitRebar.Contexts
{
    using Autodesk.Revit.UI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Main context
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        /// <param name="uiApplication">Revit API UI Application</param>
        public MainContext(UIApplication uiApplication)
        {
            // Each sub-context reads its saved choices from user configuration while it is being
            // constructed. The connect context also queries the active document, so it needs a
            // document to be open.
            SplitMethod = new SplitMethodContext();
            ConnectMethod = new ConnectMethodContext(uiApplication);
            SpreadContext = new SpreadContext();
        }

        /// <summary>
        /// Gets split method
        /// </summary>
        public SplitMethodContext SplitMethod { get; }

        /// <summary>
        /// Gets connect method
        /// </summary>
        public ConnectMethodContext ConnectMethod { get; }

        /// <summary>
        /// Gets spread context
        /// </summary>
        public SpreadContext SpreadContext { get; }
    }
}
