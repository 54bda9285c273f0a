/*
 * Tree item for one named scan of a point cloud, with a back reference to its owning cloud.
 */
namespace mprVisibility.Models
{
    internal class PointCloudScanWrapper : BaseVisItem
    {
        public PointCloudScanWrapper(string name, PointCloudWrapper parentPointCloud)
            : base(name)
        {
            ParentPointCloud = parentPointCloud;
        }

        public PointCloudWrapper ParentPointCloud { get; }
    }
}
