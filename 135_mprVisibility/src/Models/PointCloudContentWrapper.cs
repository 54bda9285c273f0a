/*
 * Named grouping node (scans or regions) under a point cloud, holding its children as plain tree
 * items.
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
