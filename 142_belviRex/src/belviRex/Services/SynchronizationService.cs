namespace belviRex.Services
{
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;

    /// <summary>
    /// Синхронизация с центральной моделью перед обработкой, по общим настройкам
    /// </summary>
    internal static class SynchronizationService
    {
        /// <summary>
        /// Если документ совместный и в настройках включен вопрос, спрашивает пользователя и синхронизирует
        /// документ с центральной моделью с параметрами из общих настроек
        /// </summary>
        public static void AskAndSynchronize()
        {
            var settings = Interop.CommonSettings;
            var document = ModPlus.UiApplication.ActiveUIDocument.Document;
            if (settings == null || !settings.AskSynchronizationBeforeRun || !document.IsWorkshared)
                return;

            if (!MessageBox.ShowYesNo(Language.GetItem("msg2"), MessageBoxIcon.Question))
                return;

            var options = new SynchronizeWithCentralOptions
            {
                Compact = settings.CompactCentralModel,
                SaveLocalAfter = settings.SaveLocalFile
            };
            options.SetRelinquishOptions(new RelinquishOptions(false)
            {
                StandardWorksets = settings.RelinquishStandardWorksets,
                FamilyWorksets = settings.RelinquishFamilyWorksets,
                CheckedOutElements = settings.RelinquishCheckedOutElements,
                ViewWorksets = settings.RelinquishViewWorksets,
                UserWorksets = settings.RelinquishUserWorksets
            });
            document.SynchronizeWithCentral(new TransactWithCentralOptions(), options);
        }
    }
}
