namespace mprMaterialManager.DataContexts
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using ModPlusAPI;
    using ModPlusStyle.Controls.Dialogs;
    using mprMaterialManager.Models.Presets;
    using mprMaterialManager.Views.Controls;

    /// <summary>
    /// Пресеты свойств материалов: XML файлы в папке плагина в данных пользователя, по файлу на пресет
    /// (имя файла - имя пресета). Сохранение и выбор - в диалогах главного окна
    /// </summary>
    public class PresetsContext
    {
        /// <summary>
        /// Папка пресетов
        /// </summary>
        public string StoragePath => Path.Combine(Constants.UserDataDirectory, ModPlusConnector.Instance.Name, "Presets");

        /// <summary>
        /// Сохранить пресет под именем и с описанием, заданными в диалоге
        /// </summary>
        /// <param name="preset">Пресет свойств материала</param>
        public void SavePreset(MaterialPreset preset)
        {
            var mainWindow = Command.Window;
            var dialog = new CustomDialog();
            var context = new SavePresetContext(
                c => SafeExecute.Execute(() =>
                {
                    DialogManager.HideMetroDialogAsync(mainWindow, dialog);
                    preset.Name = c.Name.Trim();
                    preset.Description = c.Description;
                    Save(preset);
                    mainWindow.ShowNotification(Language.GetCommonItem("saved"));
                }),
                () => DialogManager.HideMetroDialogAsync(mainWindow, dialog),
                GetPresetInfos().Select(p => p.Name));
            dialog.Content = new SavePresetControl { DataContext = context };
            DialogManager.ShowMetroDialogAsync(mainWindow, dialog);
        }

        /// <summary>
        /// Выбрать пресет в диалоге и передать его действию
        /// </summary>
        /// <param name="action">Действие с выбранным пресетом</param>
        public void LoadPreset(Action<MaterialPreset> action)
        {
            var mainWindow = Command.Window;
            var dialog = new CustomDialog();
            var context = new LoadPresetContext(
                c => SafeExecute.Execute(() =>
                {
                    DialogManager.HideMetroDialogAsync(mainWindow, dialog);
                    action(Load(c.SelectedPreset.FileName));
                }),
                () => DialogManager.HideMetroDialogAsync(mainWindow, dialog),
                p => File.Delete(p.FileName),
                GetPresetInfos());
            dialog.Content = new LoadPresetControl { DataContext = context };
            DialogManager.ShowMetroDialogAsync(mainWindow, dialog);
        }

        /// <summary>
        /// Записать пресет в файл с его именем (файл с тем же именем заменяется)
        /// </summary>
        /// <param name="preset">Пресет</param>
        public void Save(MaterialPreset preset)
        {
            Directory.CreateDirectory(StoragePath);
            using (var stream = new FileStream(Path.Combine(StoragePath, preset.Name + ".xml"), FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(MaterialPreset)).Serialize(stream, preset);
            }
        }

        /// <summary>
        /// Прочитать пресет из файла
        /// </summary>
        /// <param name="fileName">Файл пресета</param>
        public MaterialPreset Load(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (MaterialPreset)new XmlSerializer(typeof(MaterialPreset)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Сохраненные пресеты по имени (имя и описание читаются из файла без чтения всего пресета)
        /// </summary>
        public IEnumerable<PresetInfo> GetPresetInfos()
        {
            if (!Directory.Exists(StoragePath))
                return Enumerable.Empty<PresetInfo>();
            return Directory.GetFiles(StoragePath, "*.xml")
                .Select(f => (File: f, Root: XElement.Load(f)))
                .Select(p => new PresetInfo(
                    p.Root.Element(nameof(MaterialPreset.Name))?.Value ?? Path.GetFileNameWithoutExtension(p.File),
                    p.Root.Element(nameof(MaterialPreset.Description))?.Value ?? string.Empty,
                    p.File))
                .OrderBy(p => p.Name)
                .ToList();
        }
    }
}
