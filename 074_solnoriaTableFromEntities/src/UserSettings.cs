/*
 * Holds the plugin's options as a bindable object shared by the dialog and the table builder. A
 * single instance is loaded on first use from the ModPlus settings store under the plugin name,
 * and Save writes it back. Properties marked XmlIgnore are not stored; SetNonLoadableData fills
 * them on each run from the licensing state and the active drawing's table styles.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using solnoriaTableFromEntities.Model;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using Teigha.DatabaseServices;

// ReSharper disable InconsistentNaming
namespace solnoriaTableFromEntities
{
    public class UserSettings : ObservableObject
    {
        private static UserSettings _settings;
        private bool _isTableStyleNeeded;

        public static UserSettings Settings => _settings ?? 
                                               (_settings = new UserSettingsService(ModPlusConnector.Instance.Name)
                                                   .Get<UserSettings>());

        [XmlIgnore]
        public bool IsVisibleTrialVersionMessage { get; private set; }

        [XmlIgnore]
        public bool IsVisibleNoLicenseMessage { get; private set; }

        [XmlIgnore]
        public int TrialPeriodDaysLeft { get; private set; }

        [XmlIgnore]
        public ObservableCollection<TableStyleData> StyleDatas { get; set; } =
            new ObservableCollection<TableStyleData>();

        /// <summary>
        /// Stored, with a default of 1 when nothing is saved; AngleTolerance below is not stored,
        /// so it keeps its initial value of 15 unless code sets it.
        /// </summary>
        public double IntersectionTolerance { get; set; } = 1;

        [XmlIgnore]
        public double AngleTolerance { get; set; } = 15;

        public bool IsAutoTitleNeeded { get; set; }

        public bool IsBorderStylingNeeded { get; set; }

        public bool IsAdvancedTextFormattingNeeded { get; set; }

        public bool IsDeleteonOnCreationNeeded { get; set; }

        /// <summary>
        /// Only this setting raises PropertyChanged, so bindings see changes made to it in code;
        /// the other settings send no notification.
        /// </summary>
        public bool IsTableStyleNeeded
        {
            get => _isTableStyleNeeded;
            set
            {
                _isTableStyleNeeded = value;
                OnPropertyChanged(nameof(IsTableStyleNeeded));
            }
        }

        public bool IsTextPositioningNeeded { get; set; }

        public TableStyleData SelectedData { get; set; }

        public void Save()
        {
            new UserSettingsService(ModPlusConnector.Instance.Name).Set(this);
        }

        public void SetNonLoadableData()
        {
            SetLicensingData();
            SetTableStyles();
        }

        /// <summary>
        /// If the function is bought, all three flags keep their defaults. Otherwise a running
        /// trial shows its remaining days, and an expired trial shows the no-license message.
        /// </summary>
        private void SetLicensingData()
        {
            if (ModPlusAPI.Registration.IsFunctionBought(ModPlusConnector.Instance))
                return;
            if (ModPlusAPI.Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var daysLeft))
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

        /// <summary>
        /// Rebuilds the style list from the active drawing's table style dictionary through the
        /// open top transaction, then restores the saved choice by name. For example, a saved
        /// choice named Standard is kept if the drawing has a style called Standard; otherwise the
        /// first dictionary entry is used. With no styles at all, SelectedData stays unchanged.
        /// </summary>
        private void SetTableStyles()
        {
            var doc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var transaction = db.TransactionManager.TopTransaction;
            var tempSelData = SelectedData;
            StyleDatas.Clear();
            var dict = (DBDictionary)transaction.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);
            foreach (var entry in dict)
            {
                var id = entry.Value;
                var tableStyle = (TableStyle)transaction.GetObject(id, OpenMode.ForRead);
                StyleDatas.Add(new TableStyleData(tableStyle.Name, id));
            }

            if (tempSelData is not null)
            {
                var temp = StyleDatas.Select(d => d).Where(d => d.Name == tempSelData.Name).ToArray();
                if (temp.Any())
                {
                    SelectedData = temp[0];
                    return;
                }

                if (StyleDatas.Count > 0)
                {
                    SelectedData = StyleDatas[0];
                    return;
                }
            }

            if (StyleDatas.Count > 0)
            {
                SelectedData = StyleDatas[0];
            }
        }
    }
}
