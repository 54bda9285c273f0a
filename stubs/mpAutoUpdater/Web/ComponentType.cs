// Stand-in of the auto-update module's library: the types of components whose updates it checks.
namespace mpAutoUpdater.Web
{
    /// <summary>
    /// Тип компонента
    /// </summary>
    public enum ComponentType
    {
        /// <summary>База блоков DWG</summary>
        DwgBase
    }
}
