/*
 * Entry point for the mpMultiOffset AutoCAD command, which can start from an existing pick set.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;

namespace mpMultiOffset
{
    /// <summary>
    /// ModPlus command class
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Call command
        /// </summary>
        [CommandMethod("ModPlus", "mpMultiOffset", CommandFlags.UsePickSet)]
        public static void MpMultiOffset()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            // The command sends its start notice, then hands all selection, preview and offset
            // work to a fresh controller.
            var controller = new MultiOffsetController();
            controller.Execute();
        }
    }
}
