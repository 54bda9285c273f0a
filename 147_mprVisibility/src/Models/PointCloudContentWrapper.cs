/*
 * Named group node holding a list of child items. PointCloudWrapper uses it for a point cloud's
 * scans and its regions.
 */
using System.Collections.Generic;

namespace mprVisibility.Models
{
    internal class PointCloudContentWrapper : BaseVisItem
    {
        public PointCloudContentWrapper(string name, List<BaseVisItem> items)
            : base(name)
        {
            Items = items;
        }

        public List<BaseVisItem> Items { get; }
    }
}
