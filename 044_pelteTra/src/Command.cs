/*
 * Registers the pelteTra AutoCAD command, which also accepts a preselected set, reports its start
 * to ModPlus statistics and then runs the plugin's selection and conversion loop inside
 * SafeExecute.
 */
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using ModPlusAPI.Enums;

namespace pelteTra
{
	/// <summary>Команда для конвертации из примитивов в выноску</summary>
	public static class Command
    {
		/// <summary>Старт</summary>
        [CommandMethod("ModPlus", "pelteTra", CommandFlags.UsePickSet)]
		public static void Start()
        {
            SafeExecute.Execute(() =>
            {
				Statistic.SendCommandStarting(ModPlusConnector.Instance);

                new PluginStarter().Run();
            });
        }
	}
}
