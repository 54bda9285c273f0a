/*
 * Marks the active sheet's origin by drawing two detail lines inside one transaction: one along X
 * and one along Y, each running from 10 mm before the origin to 10 mm after it, giving a 20 mm
 * cross. If the active graphical view is not a sheet, nothing is drawn and the command still
 * returns Succeeded. The work is wrapped in SafeExecute.Execute.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using RenbeRia.Utils;

namespace mideDor.Commands
{
    /// <inheritdoc />
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class ShowSheetOriginCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SafeExecute.Execute(() =>
            {
                // Also returns early when ActiveGraphicalView is null, because the type pattern
                // fails on null.
                if (!(commandData.Application.ActiveUIDocument.ActiveGraphicalView is ViewSheet sheet))
                    return;
                using (var t = new Transaction(commandData.Application.ActiveUIDocument.Document, "Show Sheet Origin"))
                {
                    t.Start();
                    var origin = sheet.Origin;
                    // origin ± 10 mm converted to feet along BasisX; for example, an origin at
                    // (0,0,0) gives endpoints (−10 mm, 0) and (+10 mm, 0) in internal feet.
                    var line = Line.CreateBound(
                        origin - 10.MmToFt() * XYZ.BasisX,
                        origin + 10.MmToFt() * XYZ.BasisX);
                    commandData.Application.ActiveUIDocument.Document.Create.NewDetailCurve(sheet, line);
                    line = Line.CreateBound(
                        origin - 10.MmToFt() * XYZ.BasisY,
                        origin + 10.MmToFt() * XYZ.BasisY);
                    commandData.Application.ActiveUIDocument.Document.Create.NewDetailCurve(sheet, line);
                    t.Commit();
                }
            });
            return Result.Succeeded;
        }
    }
}
