using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace pelteTra
{
	public partial class PluginStarter
	{
		private void FillLayers()
		{
			var db = Application.DocumentManager.MdiActiveDocument.Database;

			using (var tr = db.TransactionManager.StartTransaction())
			{
				var layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);

				// Cleared first so repeated runs do not duplicate names.
				_settings.LayerNames.Clear();

				foreach (var id in layerTable)
				{
					_settings.LayerNames.Add(((LayerTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name);
				}

				// With no saved layer name, the drawing's current layer is offered.
				if (_settings.LayerName is null)
				{
					_settings.LayerName = ((LayerTableRecord)tr.GetObject(db.Clayer, OpenMode.ForRead)).Name;
				}

				tr.Commit();
			}
		}
	}
}
