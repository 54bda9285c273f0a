namespace mpProductInsert
{
    using Autodesk.AutoCAD.Runtime;

    /// <summary>
    /// Plugin entry point loaded by AutoCAD; attaches the product data item to the objects' context menu for
    /// the lifetime of the session.
    /// </summary>
    public class App : IExtensionApplication
    {
        public void Initialize()
        {
            ShowProductDataContextMenu.Attach();
        }

        public void Terminate()
        {
            // Detaching on unload keeps the menu from starting a command of a plugin that is no longer
            // initialised.
            ShowProductDataContextMenu.Detach();
        }
    }
}
