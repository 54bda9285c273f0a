/*
 * Groups wall openings that share one reinforcement data object and exposes summary strings for
 * display. Each opening added through AddWallOpening is pointed at the group's ReinforcementData,
 * so edits to it apply to every member; openings added straight to WallOpenings skip that step.
 * Any change to the collection raises change notifications for the category, both size groups and
 * the width, so bound views re-read them. Each display property shows the GetItem("i5") text when
 * members differ and otherwise describes the first member.
 */
namespace jalviTec.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Application;
    using Enums;
    using ModPlusAPI.Mvvm;
    using static ModPlusAPI.Language;

    /// <summary>
    /// Группа проемов
    /// </summary>
    public class GroupOfWallOpenings : ObservableObject
    {
        /// <summary>
        /// A group starts out selected.
        /// </summary>
        private bool _selected = true;

        /// <summary>
        /// Инициализация нового экземпляра <see cref="GroupOfWallOpenings"/>
        /// </summary>
        /// <param name="defaultReinforcementData">Данные об усилении по умолчанию</param>
        public GroupOfWallOpenings(ReinforcementAdvancedData.WallOpeningReinforcementData defaultReinforcementData)
        {
            WallOpenings = new ObservableCollection<AdvancedOpening>();

            // The display properties have no backing fields, so their changes are announced here
            // whenever the membership changes.
            WallOpenings.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged("DisplayCategory");
                OnPropertyChanged("DisplaySizeGroupByHeight");
                OnPropertyChanged("DisplaySizeGroupByLength");
                OnPropertyChanged("DisplayWidthInMm");
            };

            // A new object filled from the defaults, so the group never holds the default instance
            // itself.
            ReinforcementData = new ReinforcementAdvancedData.WallOpeningReinforcementData();
            ReinforcementData.SetFrom(defaultReinforcementData);
        }

        /// <summary>
        /// Признак выбора всей группы
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                // The notification is raised only on an actual change.
                if (value == _selected)
                    return;
                _selected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Дети
        /// </summary>
        public ObservableCollection<AdvancedOpening> WallOpenings { get; }

        /// <summary>
        /// Параметры усиления группы проемов
        /// </summary>
        public ReinforcementAdvancedData.WallOpeningReinforcementData ReinforcementData { get; }

        /// <summary>
        /// Строковое значение группы размеров по высоте
        /// </summary>
        public string DisplaySizeGroupByHeight
        {
            get
            {
                // More than one distinct size group among the members gives the GetItem("i5") text
                // instead of a range.
                if (WallOpenings.Select(wo => wo.SizeGroupByHeight).Distinct().Count() > 1)
                    return GetItem("i5");

                // The numbers come from Settings: Min shows mn, Middle shows mn + 1 and mx, and
                // Max shows mx + 1, each after its localized labels; e.g. with mn 600 and mx 1200
                // these read 600, 601 and 1200, or 1201.
                var mn = Settings.Instance.OpeningsGroupMinSize;
                var mx = Settings.Instance.OpeningsGroupMiddleSize;
                // With no members FirstOrDefault gives null, so the switch falls to default and
                // returns an empty string.
                switch (WallOpenings.FirstOrDefault()?.SizeGroupByHeight)
                {
                    case WallOpeningSizeGroup.Min:
                        return $"{GetItem("m14")} {mn}";
                    case WallOpeningSizeGroup.Middle:
                        return $"{GetItem("m15")} {mn + 1} {GetItem("m2")} {mx}";
                    case WallOpeningSizeGroup.Max:
                        return $"{GetItem("m15")} {mx + 1}";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Строковое значение группы размеров по длине
        /// </summary>
        public string DisplaySizeGroupByLength
        {
            get
            {
                // Same rule as the height group, applied to SizeGroupByLength with the same
                // Settings bounds.
                if (WallOpenings.Select(wo => wo.SizeGroupByLength).Distinct().Count() > 1)
                    return GetItem("i5");

                var mn = Settings.Instance.OpeningsGroupMinSize;
                var mx = Settings.Instance.OpeningsGroupMiddleSize;
                switch (WallOpenings.FirstOrDefault()?.SizeGroupByLength)
                {
                    case WallOpeningSizeGroup.Min:
                        return $"{GetItem("m14")} {mn}";
                    case WallOpeningSizeGroup.Middle:
                        return $"{GetItem("m15")} {mn + 1} {GetItem("m2")} {mx}";
                    case WallOpeningSizeGroup.Max:
                        return $"{GetItem("m15")} {mx + 1}";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Строковое значение размера ширины
        /// </summary>
        public string DisplayWidthInMm
        {
            get
            {
                // Differing widths give the GetItem("i5") text; with no members the result is
                // null, not an empty string.
                if (WallOpenings.Select(wo => wo.WidthInMm).Distinct().Count() > 1)
                    return GetItem("i5");

                var advancedOpening = WallOpenings.FirstOrDefault();
                return advancedOpening?.WidthInMm.ToString();
            }
        }

        /// <summary>
        /// Строковое значение значение всех параметров группировки в группе
        /// </summary>
        public string ParametersForGrouping =>
            string.Join(", ", WallOpenings.Select(o => o.ParameterForGrouping).Distinct());

        /// <summary>
        /// Строковое значение категории
        /// </summary>
        public string DisplayCategory
        {
            get
            {
                // As with DisplayWidthInMm, an empty group yields null here.
                if (WallOpenings.Select(wo => wo.DisplayCategory).Distinct().Count() > 1)
                    return GetItem("i5");
                return WallOpenings.FirstOrDefault()?.DisplayCategory;
            }
        }

        /// <summary>
        /// Добавление проёма
        /// </summary>
        /// <param name="advancedOpening">Проеём</param>
        public void AddWallOpening(AdvancedOpening advancedOpening)
        {
            // The group's own ReinforcementData object is assigned, so every opening in the group
            // shares one instance.
            advancedOpening.ReinforcementData = ReinforcementData;
            WallOpenings.Add(advancedOpening);
        }

        /// <summary>
        /// Удаление проёма по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        public void RemoveOpeningAt(int index)
        {
            // ObservableCollection.RemoveAt throws for an index out of range; the removed opening
            // keeps its reference to this group's ReinforcementData.
            WallOpenings.RemoveAt(index);
        }
    }
}
