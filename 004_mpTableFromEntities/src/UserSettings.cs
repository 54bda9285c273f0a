namespace mpTableFromEntities
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Serialization;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using Model;

    /// <summary>
    /// Пользовательские настройки плагина
    /// </summary>
    public class UserSettings : ObservableObject
    {
        private static UserSettings _settings;

        /// <summary>
        /// Значения из локальных пользовательских настроек
        /// </summary>
        public static UserSettings Settings => _settings ?? (_settings = new UserSettingsService(ModPlusConnector.Instance.Name).Get<UserSettings>());

        /// <summary>
        /// Visibility for trial version message block
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleTrialVersionMessage { get; private set; }

        /// <summary>
        /// Visibility for no license version message block
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleNoLicenseMessage { get; private set; }

        /// <summary>
        /// Count of days of test period
        /// </summary>
        [XmlIgnore]
        public int TrialPeriodDaysLeft { get; private set; }

        /// <summary>
        /// Флаг необходимости создания автозаголовка из текста примитивов
        /// </summary>
        public bool IsAutoTitleNeeded { get; set; }

        /// <summary>
        /// Флаг необходимости стилизации границ по стилю линии-ограничения для них
        /// </summary>
        public bool IsBorderStylingNeeded { get; set; }

        /// <summary>
        /// Флаг необходимости продвинутого форматирования текста ячеек
        /// </summary>
        public bool IsAdvancedTextFormattingNeeded { get; set; }

        /// <summary>
        /// Флаг необходимости стирания иходных объектов при создании таблицы
        /// </summary>
        public bool IsDeleteonOnCreationNeeded { get; set; }

        private bool _isTableStyleNeeded;

        /// <summary>
        /// Флаг необходимости переопределения текстового стиля таблицы
        /// </summary>
        public bool IsTableStyleNeeded
        {
            get => _isTableStyleNeeded;
            set
            {
                _isTableStyleNeeded = value; OnPropertyChanged();
            }
        }

        /// <summary>
        /// Флаг необходимости распределения текста по центру ячейки
        /// </summary>
        public bool IsTextPositioningNeeded { get; set; }

        /// <summary>
        /// Table styles come from the current drawing, so they are rebuilt each time the dialog
        /// opens rather than stored.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TableStyleData> StyleDatas { get; set; } = new ObservableCollection<TableStyleData>();

        /// <summary>
        /// Stored so the choice can be matched by name in the next drawing; its object id is
        /// refreshed from the current drawing's dictionary.
        /// </summary>
        public TableStyleData SelectedData { get; set; }

        [XmlIgnore]
        public double AngleTolerance { get; set; } = 15;

        public double IntersectionTolerance { get; set; } = 1;

        public void Save()
        {
            new UserSettingsService(ModPlusConnector.Instance.Name).Set(this);
        }

        public void SetNonLoadableData()
        {
            SetLicensingData();
            SetTableStyles();
        }

        private void SetLicensingData()
        {
            // Trial and no-license flags are only ever set to true here and never reset, so a
            // later purchase in the same session does not hide a message that was already shown.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out int daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }

        private void SetTableStyles()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Needs an outer transaction already open, as Command starts one before showing the
            // dialog.
            Transaction tr = db.TransactionManager.TopTransaction;

            // The previous choice is kept before Clear so it can be restored by name.
            var tempSelData = SelectedData;

            StyleDatas.Clear();

            var dbd = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);

            foreach (DBDictionaryEntry entry in dbd)
            {
                var objectID = entry.Value;
                var tableStyle = (TableStyle)tr.GetObject(objectID, OpenMode.ForRead);
                StyleDatas.Add(new TableStyleData(tableStyle.Name, objectID));
            }

            if (tempSelData != null)
            {
                var selectedSetting = (from d in StyleDatas
                    where d.Name == tempSelData.Name
                    select d).ToArray();
                if (selectedSetting.Any())
                {
                    SelectedData = selectedSetting[0];
                    return;
                }

                // If the saved style no longer exists, the first style is used. With no styles at
                // all, SelectedData keeps its stale value.
                if (StyleDatas.Count > 0)
                {
                    SelectedData = StyleDatas[0];
                    return;
                }
            }

            if (StyleDatas.Count > 0)
                SelectedData = StyleDatas[0];
        }
    }
}
