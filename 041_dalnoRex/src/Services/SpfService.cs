/*
 * Reads and switches the shared parameter file used by the Revit application, wrapping the opened
 * definition file in an SpfFile. Each method handles its own failures. GetCurrentSpfFile reports
 * them on the optional window, while the other methods show an exception box, and the methods that
 * return an SpfFile return null. SelectSpfFromFolder changes the application's shared parameter
 * file path before it opens the file.
 */
using System;
using System.IO;
using System.Linq;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Views;
using ModPlusStyle.Controls.Dialogs;
using WF = System.Windows.Forms;

namespace dalnoRex.Services
{
    /// <summary>
    /// Работа с файлом общих параметров
    /// </summary>
    public class SpfService
    {
        /// <summary>
        /// Получить текущий файл общих параметров
        /// </summary>
        public SpfFile GetCurrentSpfFile(MainWindow win = null)
        {
            // Any exception from opening the file or building the SpfFile ends in a null result,
            // not a thrown exception.
            try
            {
                return new SpfFile(ModPlus.UiApplication.Application.OpenSharedParameterFile());
            }
            catch
            {
                // A message is shown only when a window is passed in; the async call is not
                // awaited, so null is returned at once.
                win?.ShowMessageAsync(Language.GetItem("msg29"), null);
                return null;
            }
        }

        /// <summary>
        /// Выбрать файл
        /// </summary>
        public void SetSpf(SpfFile spfFile)
        {
            try
            {
                // FileInfo turns a relative name into a full path; a null spfFile sets the path to
                // an empty string.
                ModPlus.UiApplication.Application.SharedParametersFilename = spfFile != null
                    ? new FileInfo(spfFile.Filename).FullName
                    : string.Empty;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Выбрать файл спецификации общих параметров для его использования
        /// </summary>
        public SpfFile SelectSpfFromFolder()
        {
            try
            {
                // Stays empty when the dialog is cancelled, which leads to the early null return
                // below.
                var fileName = string.Empty;
                using (var openFileDialog = new WF.OpenFileDialog())
                {
                    openFileDialog.Reset();
                    // Only .txt files are offered, with a localized label in front of the pattern.
                    openFileDialog.Filter = Language.GetItem("t71") + @" (*.txt)|*.txt";
                    openFileDialog.Multiselect = false;
                    openFileDialog.CheckFileExists = true;
                    openFileDialog.CheckPathExists = true;
                    if (openFileDialog.ShowDialog() == WF.DialogResult.OK)
                    {
                        fileName = openFileDialog.FileNames.FirstOrDefault();
                    }
                }

                // A cancelled dialog returns null without changing the application's shared
                // parameter file setting.
                if (string.IsNullOrEmpty(fileName))
                    return null;

                // The application setting is changed before the file is opened, so it stays
                // changed even if opening or wrapping the file throws.
                ModPlus.UiApplication.Application.SharedParametersFilename = fileName;
                return new SpfFile(ModPlus.UiApplication.Application.OpenSharedParameterFile());
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return null;
            }
        }
    }
}
