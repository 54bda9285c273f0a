namespace mideDor.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Provides modeling of the revit grouping items: sheet group, browser organization parameter, assembly
    /// </summary>
    public class GroupRowItem : AbstractRowItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupRowItem"/> class.
        /// </summary>
        /// <param name="sectionName">Group name</param>
        /// <param name="parentGroup">Parent group <see cref="GroupRowItem"/></param>
        /// <param name="level">Current level</param>
        public GroupRowItem(string sectionName, GroupRowItem parentGroup, int level)
        {
            // Level is the depth in the tree; the root is built with -1 so its direct children can
            // start at 0.
            ParentGroup = parentGroup;
            Level = level;
            Title = sectionName;
            DisplayTitle = sectionName;
        }

        /// <summary>
        /// Sheet collection id
        /// </summary>
        public ElementId SheetCollectionId { get; set; }

        /// <summary>
        /// Assembly id <see cref="AssemblyInstance"/>
        /// </summary>
        public ElementId AssemblyId { get; set; }

        /// <inheritdoc/>
        public override bool IsSheetCollection => SheetCollectionId != null && SheetCollectionId != ElementId.InvalidElementId;

        /// <inheritdoc/>
        public override bool IsAssembly => AssemblyId != null && AssemblyId != ElementId.InvalidElementId;

        /// <inheritdoc/>
        public override bool CanShowMaskName => false;

        /// <inheritdoc/>
        public override bool IsThreeStateToPrint => true;

        /// <summary>
        /// Current level
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// Provides sort sheets and groups at specified comparer
        /// </summary>
        /// <param name="comparer">Comparer</param>
        public void Sort(IComparer<AbstractRowItem> comparer)
        {
            // Children are sorted first, depth first, then this level's nodes are reordered; Nodes
            // is replaced with a new list rather than sorted in place.
            foreach (var groupRowItem in Nodes.OfType<GroupRowItem>()) groupRowItem.Sort(comparer);
            Nodes = Nodes.OrderBy(n => n, comparer).ToList();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Title;
        }
    }
}
