namespace mideDor.Model
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusStyle.Controls.TreeList;
    using Services;

    /// <summary>
    /// The Revit sheets model as tree
    /// </summary>
    public class RevitSheets : ITreeModel, IEnumerable<AbstractRowItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RevitSheets"/> class.
        /// </summary>
        /// <param name="document">Revit document <see cref="mideDor.Model.PrintDocument"/></param>
        /// <param name="generalSettings">General settings <see cref="mideDor.Model"/></param>
        public RevitSheets(PrintDocument document, GeneralSettings generalSettings)
        {
            // Both constructors build a root group at level -1 with a localized title; sheets and
            // groups read from the document become its nodes.
            var root = new GroupRowItem(Language.GetItem("h42"), null, -1);
            var sheetItems = RevitReadService.GetSheets(document, generalSettings, root, ElementId.InvalidElementId);
            root.Nodes = sheetItems;

            Root = root;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitSheets"/> class.
        /// </summary>
        /// <param name="viewSheet">Source view sheet</param>
        /// <param name="document">Revit document <see cref="mideDor.Model.PrintDocument"/></param>
        /// <param name="generalSettings">General settings <see cref="mideDor.Model"/></param>
        public RevitSheets(ViewSheet viewSheet, PrintDocument document, GeneralSettings generalSettings)
        {
            var root = new GroupRowItem(Language.GetItem("h42"), null, -1);
            // Passing a sheet id restricts reading to that sheet; the other constructor passes
            // InvalidElementId to read all sheets.
            var sheetItems = RevitReadService.GetSheets(document, generalSettings, root, viewSheet.Id);
            root.Nodes = sheetItems;

            Root = root;
        }

        /// <summary>
        /// Root item
        /// </summary>
        public AbstractRowItem Root { get; }

        /// <summary>
        /// Get children <see cref="AbstractRowItem"/>
        /// </summary>
        /// <param name="parent">Parent item</param>
        /// <returns>Sequence of the <see cref="AbstractRowItem"/></returns>
        public IEnumerable GetChildren(object parent)
        {
            // A null parent means the tree control asks for top-level items, which is only the
            // root; any other object type yields nothing.
            switch (parent)
            {
                case AbstractRowItem it:
                    {
                        foreach (var item in it.Nodes)
                        {
                            yield return item;
                        }

                        break;
                    }

                case null:
                    yield return Root;
                    break;
            }
        }

        /// <summary>
        /// Indicates whether the specified node has child nodes.
        /// </summary>
        /// <param name="parent">Parent item</param>
        /// <returns>true if the specified parent node has child nodes; otherwise, false.</returns>
        public bool HasChildren(object parent)
        {
            // Only group rows can have children; sheet rows always report none.
            if (parent is GroupRowItem parentRevitSheet)
            {
                return parentRevitSheet.Nodes.Any();
            }

            return false;
        }

        /// <inheritdoc/>
        public IEnumerator<AbstractRowItem> GetEnumerator()
        {
            // Enumeration starts at the root's direct children and does not include the root
            // itself or deeper levels.
            return Root.Nodes.GetEnumerator();
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
