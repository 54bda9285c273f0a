/*
 * Tree item for one named point cloud region, keeping a reference to the point cloud wrapper that
 * owns it.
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
