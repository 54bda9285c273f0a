/*
 * Registers the nanoCAD command that reports its start to ModPlus statistics, then runs a new
 * multi-offset controller inside SafeExecute.
 */
namespace solnoriaMultiOffset;

using ModPlusAPI;
using Teigha.Runtime;

public static class App
{
    [CommandMethod("ModPlus", "solnoriaMultiOffset", CommandFlags.UsePickSet)]
    public static void Start() =>
        SafeExecute.Execute(() =>
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            new MultiOffsetController().Execute();
        });
}
