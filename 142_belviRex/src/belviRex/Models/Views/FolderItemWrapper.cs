namespace belviRex.Models.Views
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// FolderItemInfo wrapper
    /// </summary>
    internal class FolderItemWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderItemWrapper"/> class.
        /// </summary>
        /// <param name="folderItemInfo">FolderItemInfo</param>
        public FolderItemWrapper(FolderItemInfo folderItemInfo)
        {
            // Copies only the name, so the wrapper keeps no reference to the FolderItemInfo.
            Name = folderItemInfo.Name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderItemWrapper"/> class.
        /// </summary>
        /// <param name="name">Name</param>
        public FolderItemWrapper(string name)
        {
            // Used when a folder name is known without a FolderItemInfo.
            Name = name;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; }
    }
}
