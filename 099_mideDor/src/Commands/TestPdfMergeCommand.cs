/*
 * Lets the user pick several PDF files in a dialog, wraps each path in a PdfFile in the order
 * FileNames returns them, and passes the list to MergePdfService.Merge with null as the second
 * argument. Cancelling the dialog does nothing. The whole action runs inside SafeExecute.Execute,
 * and the command returns Succeeded either way.
 */
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Microsoft.Win32;
using ModPlusAPI;
using mideDor.Model;
using mideDor.Services;

namespace mideDor.Commands
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    internal class TestPdfMergeCommand : Autodesk.Revit.UI.IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            SafeExecute.Execute(() =>
            {
                var ofd = new OpenFileDialog { Multiselect = true, Filter = @"PDF|*.pdf" };
                if (ofd.ShowDialog() != true)
                    return;
                var pdfFiles = new List<PdfFile>();
                foreach (string fileName in ofd.FileNames)
                {
                    pdfFiles.Add(new PdfFile(fileName));
                }

                var mergePdfService = new MergePdfService();
                mergePdfService.Merge(pdfFiles, null);
            });
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
