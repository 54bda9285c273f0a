/*
 * Tree item for one named point cloud scan, keeping a reference to the point cloud wrapper that
 * owns it.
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
