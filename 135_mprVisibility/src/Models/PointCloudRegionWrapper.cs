/*
 * Tree item for one named region of a point cloud, keeping a reference back to its owning cloud.
 */
namespace mprVisibility.Models
{
    internal class PointCloudRegionWrapper : BaseVisItem
    {
        public PointCloudRegionWrapper(string name, PointCloudWrapper parentPointCloud)
            : base(name)
        {
            ParentPointCloud = parentPointCloud;
        }

        public PointCloudWrapper ParentPointCloud { get; }
    }
}
