using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using ModPlusAPI;
using solnoriaTxtNumCopy.View;
using solnoriaTxtNumCopy.ViewModel;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace solnoriaTxtNumCopy
{
    /// <summary>
    /// Команда
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Запуск команды: выбор текста и окно настройки копирования с нумерацией
        /// </summary>
        [CommandMethod("ModPlus", "solnoriaTxtNumCopy", CommandFlags.Modal)]
        public void Start()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            var doc = Application.DocumentManager.MdiActiveDocument;
            SafeExecute.Execute(() =>
            {
                var peo = new PromptEntityOptions("\n" + Language.GetItem("solnoriaNotes", "h49"));
                peo.SetRejectMessage("\n" + Language.GetItem("solnoriaNotes", "h50"));
                peo.AddAllowedClass(typeof(DBText), false);
                peo.AddAllowedClass(typeof(MText), false);
                var per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                    return;

                string originalText;
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    var ent = tr.GetObject(per.ObjectId, OpenMode.ForRead);
                    originalText = ent is MText mText ? mText.Text : ((DBText)ent).TextString;
                }

                ShowSetupWindow(originalText);
            });
        }

        /// <summary>
        /// The window is made in its own method, after the text is picked. The copying that the
        /// settings describe is not in the add-in, so the command ends with the settings saved.
        /// </summary>
        private static void ShowSetupWindow(string originalText)
        {
            var window = new NumCopySetupWindow();
            window.DataContext = new NumCopySetupViewModel(originalText, window);
            if (Application.ShowModalWindow(window) == true)
                UserSettings.Settings.Save();
        }
    }
}
