/*
 * Snapshots the sheet browser tree into private info objects and writes that snapshot back onto a
 * later tree. Saved state covers expansion for groups and sheets, checks for sheets and views, and
 * each sheet's copy count and new name. Restoring walks the saved tree and matches groups by name
 * and sheets and views by Id. Matching happens only under an already matched parent. Saved entries
 * with no match are skipped, and live items with no saved entry keep their current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprSheetCopy.Models;

namespace mprSheetCopy.Services
{
    /// <summary>
    /// Cache for saving and restoring browser state
    /// </summary>
    public class BrowserCache
    {
        /// <summary>
        /// The top-level snapshot. It is filled only from the constructor, so RestoreState can be
        /// called any number of times with the same state.
        /// </summary>
        private List<BrowserGroupInfo> _hLevelGroupInfos;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="browserGroups">Browser groups</param>
        public BrowserCache(IEnumerable<BrowserGroup> browserGroups)
        {
            SaveState(browserGroups);
        }

        /// <summary>
        /// Save current brower state
        /// </summary>
        /// <param name="browserGroups">Browser groups</param>
        private void SaveState(IEnumerable<BrowserGroup> browserGroups)
        {
            _hLevelGroupInfos = new List<BrowserGroupInfo>();

            foreach (var browserGroup in browserGroups)
            {
                // The cast holds because BuildBrowserItemInfo returns a BrowserGroupInfo for every
                // BrowserGroup.
                _hLevelGroupInfos.Add((BrowserGroupInfo) BuildBrowserItemInfo(browserGroup));
            }
        }

        /// <summary>
        /// Build BrowserItemInfo item from BrowserItem
        /// </summary>
        /// <param name="browserItem">BrowserItem</param>
        /// <returns>BrowserItemInfo item</returns>
        /// <exception cref="ArgumentException">Wrong type</exception>
        private BrowserItemInfo BuildBrowserItemInfo(IBrowserItem browserItem)
        {
            // Recurses depth-first. Groups hold sub-items, sheets hold their views, and views are
            // leaves.
            if (browserItem is BrowserGroup browserGroup)
            {
                var bg = new BrowserGroupInfo
                {
                    Name = browserGroup.Name,
                    IsExpanded = browserGroup.IsExpanded
                };
                foreach (var subItem in browserGroup.SubItems)
                {
                    bg.Children.Add(BuildBrowserItemInfo(subItem));
                }

                return bg;
            }

            if (browserItem is BrowserSheet browserSheet)
            {
                var browserSheetInfo = new BrowserSheetInfo
                {
                    Id = browserSheet.Id,
                    IsChecked = browserSheet.IsChecked,
                    IsExpanded = browserSheet.IsExpanded,
                    CopyCount = browserSheet.CopyCount,
                    NewName = browserSheet.NewName
                };
                foreach (var view in browserSheet.Views)
                {
                    browserSheetInfo.Children.Add(BuildBrowserItemInfo(view));
                }

                return browserSheetInfo;
            }

            // Views save only Id and check state. Their inherited IsExpanded keeps its default and
            // is never restored.
            if (browserItem is BrowserSheetView browserSheetView)
            {
                return new BrowserSheetViewInfo
                {
                    Id = browserSheetView.Id, 
                    IsChecked = browserSheetView.IsChecked
                };
            }

            // Throws for any IBrowserItem that is not a group, sheet or view.
            throw new ArgumentException("Wrong IBrowserItem type");
        }

        /// <summary>
        /// Restore saved state to browserGroups
        /// </summary>
        /// <param name="browserGroups">Browser groups</param>
        public void RestoreState(IEnumerable<BrowserGroup> browserGroups)
        {
            MatchAndRestore(browserGroups, _hLevelGroupInfos);
        }
        
        private void MatchAndRestore(IEnumerable<IBrowserItem> browserItems, 
            IEnumerable<BrowserItemInfo> browserItemInfos)
        {
            foreach (var browserItemInfo in browserItemInfos)
            {                
                if (browserItemInfo is BrowserGroupInfo browserGroupInfo)
                {
                    // Picks the first group with that name, so among groups sharing a name, only
                    // the first gets the saved state.
                    var bGroup =
                        browserItems
                            .OfType<BrowserGroup>()
                            .FirstOrDefault(bg => bg.Name == browserGroupInfo.Name);

                    if (bGroup == null)
                        continue;

                    bGroup.IsExpanded = browserGroupInfo.IsExpanded;

                    // Sub-items are searched only inside the matched group. A sheet now under a
                    // different group is not found and keeps its current values.
                    MatchAndRestore(bGroup.SubItems, browserGroupInfo.Children);
                }
                else if (browserItemInfo is BrowserSheetInfo browserSheetInfo)
                {
                    // For example, a saved sheet with Id 5, CopyCount 3 and a new name restores
                    // those values onto the sheet with Id 5 in the same-named group, and then onto
                    // its views by Id.
                    var bSheetTag =
                        browserItems
                            .OfType<BrowserSheet>()
                            .FirstOrDefault(bs => bs.Id == browserSheetInfo.Id);

                    if (bSheetTag == null)
                        continue;

                    bSheetTag.IsChecked = browserSheetInfo.IsChecked;
                    bSheetTag.IsExpanded = browserSheetInfo.IsExpanded;
                    bSheetTag.CopyCount = browserSheetInfo.CopyCount;
                    bSheetTag.NewName = browserSheetInfo.NewName;
                    
                    // browserItemInfo is the same object as browserSheetInfo, so these are the
                    // sheet's saved views.
                    MatchAndRestore(bSheetTag.Views, browserItemInfo.Children);
                }
                else if (browserItemInfo is BrowserSheetViewInfo browserSheetViewInfo)
                {
                    var bSheetViewTag =
                        browserItems
                            .OfType<BrowserSheetView>()
                            .FirstOrDefault(bsv => bsv.Id == browserSheetViewInfo.Id);

                    if (bSheetViewTag == null)
                        continue;

                    bSheetViewTag.IsChecked = browserSheetViewInfo.IsChecked;
                }
                else
                {
                    // Reached only by an info type other than the three built in
                    // BuildBrowserItemInfo.
                    throw new ArgumentException("Wrong BrowserItemInfo type");
                }
            }
        }

        /// <summary>
        /// Browser item info
        /// </summary>
        private abstract class BrowserItemInfo
        {
            /// <summary>
            /// Restored for groups and sheets only.
            /// </summary>
            public bool IsExpanded;

            /// <summary>
            /// Saved child entries in the same order as the live sub-items or views.
            /// </summary>
            public List<BrowserItemInfo> Children = new List<BrowserItemInfo>();
        }

        private class BrowserGroupInfo : BrowserItemInfo
        {
            public string Name;
        }

        private class BrowserSheetInfo : BrowserItemInfo
        {
            public ElementId Id;
            public bool IsChecked;
            public int CopyCount;
            public string NewName;
        }
        
        private class BrowserSheetViewInfo : BrowserItemInfo
        {
            public ElementId Id;
            public bool IsChecked;
        }
    }
}
