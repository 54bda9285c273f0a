using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using elmeVio.Models.ReinforcementAdvancedData;
using elmeVio.Models.TransverseShapes;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.SaveDataObjects;
using Reinforcement.Common.Models.WorkRebarsPosition;

namespace elmeVio.Models.WorkRebarsPosition
{
    /// <summary>
    /// Базовые данные об расположении, количестве, интервалах, максимальных и минимальных полях - 
    /// в зависимости от схемы армирования, профиля колоны и типа арматуры
    /// </summary>
    public abstract class BaseWorkRebarsPosition : ObservableObject, IWorkRebarsPosition, ICloneable
    {
        /// <summary>
        /// These column data properties are the only ones that trigger a full recalculation.
        /// </summary>
        private readonly string[] _propertiesToRaise = { "WorkingRebarCover" };

        private int _widthRebarsCount;
        private int _heightRebarsCount;
        private int _firstLineMinCount;
        private int _firstLineMaxCount;
        private int _secondLineMinCount;
        private int _secondLineMaxCount;
        private bool _isEnableEditSpaces;
        /// <summary>
        /// Если это свойство равно True - это значит, что вычисление ведётся через загрузку сохранённых данных
        /// <para>Задача - отменить пересчет в свойствах очереди (т.е. при создании). Потому что позиция известна из файла</para>
        /// </summary>
        private bool _isSetFromSdoInProgress;

        /// <inheritdoc />
        protected BaseWorkRebarsPosition()
        {
            RebarsData = new List<WorkRebarData>();
            WidthSpaces = new ObservableCollection<SpaceBetweenRods>();
            WidthSpaces.CollectionChanged += LineSpacesOnCollectionChanged;
            HeightSpaces = new ObservableCollection<SpaceBetweenRods>();
            HeightSpaces.CollectionChanged += LineSpacesOnCollectionChanged;
            TextBetweenRods = new ObservableCollection<DrawGeometryText>();
            RebarNumberText = new ObservableCollection<DrawGeometryText>();
        }

        /// <inheritdoc />
        protected BaseWorkRebarsPosition(ColumnReinforcementData columnReinforcementData) : this()
        {
            ColumnReinforcementData = columnReinforcementData;
        }

        /// <summary>
        /// Событие, которое отправляет прорисовщик, если необходимо перерисовать схему расответа
        /// </summary>
        public event EventHandler Recalculated;

        #region IWorkRebarsPosition

        /// <summary>
        /// Все данные об армировании колоны
        /// </summary>
        public ColumnReinforcementData ColumnReinforcementData { get; set; }

        /// <summary>
        /// Признак - валидность данных об позиции арматурных стержней
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Признак - наличие возможности редактирования полей расположения арматурных стержней
        /// </summary>
        public bool CanEditSpaces { get; set; }

        /// <summary>
        /// Признак - можно ли редактировать поля между арматурными стержнями (всегда можно редактировать, если 4 стержня)
        /// </summary>
        public bool IsEnableEditSpaces
        {
            get => _isEnableEditSpaces;
            set
            {
                _isEnableEditSpaces = value;
                OnPropertyChanged("IsEnableEditSpaces");
            }
        }

        /// <inheritdoc />
        public List<WorkRebarData> RebarsData { get; }

        #region RebarsCountOnWidth

        /// <summary>
        /// Кол-во стержней рабочей арматуры определённого диаметра
        /// <para>В город преобразователях округляем кол-во в большую сторону, т.к. кол-во может быть нецелочисленным</para>
        /// </summary>
        public int WidthRebarsCount
        {
            get => _widthRebarsCount;
            set
            {
                _widthRebarsCount = value;
                OnPropertyChanged("WidthRebarsCount");
            }
        }

        /// <summary>
        /// Заголовок для комбобокса кол-ва
        /// </summary>
        public string WidthRebarsHeader { get; set; }

        /// <summary>
        /// Интервал значений для комбобокса кол-ва
        /// </summary>
        public int WidthRebarsInterval { get; set; }

        /// <summary>
        /// Минимальное кол-во стержней
        /// </summary>
        public int WidthMinCount
        {
            get => _firstLineMinCount;
            set
            {
                _firstLineMinCount = value;
                OnPropertyChanged("WidthMinCount");
            }
        }

        /// <summary>
        /// Максимальное кол-во стержней
        /// </summary>
        public int WidthMaxCount
        {
            get => _firstLineMaxCount;
            set
            {
                // Lowering the maximum below the current count clamps the count down to it. Otherwise
                // the count is left alone.
                var needGoToMaxCount = value < _widthRebarsCount;
                _firstLineMaxCount = value;
                OnPropertyChanged("WidthMaxCount");
                if (needGoToMaxCount)
                    WidthRebarsCount = value;
            }
        }

        /// <summary>
        /// Данные расстановки по ширине
        /// </summary>
        public ObservableCollection<SpaceBetweenRods> WidthSpaces { get; }
        #endregion

        #region RebarsCountOnHeight

        /// <summary>
        /// Признак - показывать или нет расстановку сторон по высоте
        /// </summary>
        public bool IsVisibleHeightRebars { get; set; }

        /// <summary>
        /// Кол-во стержней рабочей арматуры определённого диаметра
        /// <para>В город преобразователях округляем кол-во в большую сторону, т.к. кол-во может быть нецелочисленным</para>
        /// </summary>
        public int HeightRebarsCount
        {
            get => _heightRebarsCount;
            set
            {
                _heightRebarsCount = value;
                OnPropertyChanged("HeightRebarsCount");
            }
        }

        /// <summary>
        /// Заголовок для комбобокса кол-ва
        /// </summary>
        public string HeightRebarsHeader { get; set; }

        /// <summary>
        /// Интервал значений для комбобокса кол-ва
        /// </summary>
        public int HeightRebarsInterval { get; set; }

        /// <summary>
        /// Минимальное кол-во стержней
        /// </summary>
        public int HeightMinCount
        {
            get => _secondLineMinCount;
            set
            {
                _secondLineMinCount = value;
                OnPropertyChanged("HeightMinCount");
            }
        }

        /// <summary>
        /// Максимальное кол-во стержней
        /// </summary>
        public int HeightMaxCount
        {
            get => _secondLineMaxCount;
            set
            {
                // This follows the same rule as WidthMaxCount: the count is clamped only when the
                // new maximum is below it.
                var needGoToMaxCount = value < _heightRebarsCount;
                _secondLineMaxCount = value;
                OnPropertyChanged("HeightMaxCount");
                if (needGoToMaxCount)
                    HeightRebarsCount = value;
            }
        }

        /// <summary>
        /// Данные расстановки по высоте
        /// </summary>
        public ObservableCollection<SpaceBetweenRods> HeightSpaces { get; }
        #endregion

        /// <summary>
        /// Текст с цифрами на расстоянии между стержнями
        /// </summary>
        public ObservableCollection<DrawGeometryText> TextBetweenRods { get; }

        /// <summary>
        /// Текст с номерами стержней
        /// </summary>
        public ObservableCollection<DrawGeometryText> RebarNumberText { get; }

        /// <summary>
        /// Команда пересчёта расстановки
        /// </summary>
        public ICommand CalculateAllCommand =>
            new RelayCommand(() => CalculateAll(true));

        /// <summary>
        /// Подписки на события
        /// </summary>
        public void Subscribe()
        {
            // Subscribe and Unsubscribe must be called in pairs. A second Subscribe without an
            // Unsubscribe would attach each handler twice and run every recalculation twice.
            ColumnReinforcementData.PropertyChanged += ColumnReinforcementDataOnPropertyChanged;
            ColumnReinforcementData.WorkingRebarBarType.PropertyChanged += WorkingRebarBarTypeOnPropertyChanged;
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Отказ от подписей на события
        /// </summary>
        public void Unsubscribe()
        {
            ColumnReinforcementData.PropertyChanged -= ColumnReinforcementDataOnPropertyChanged;
            ColumnReinforcementData.WorkingRebarBarType.PropertyChanged -= WorkingRebarBarTypeOnPropertyChanged;
            PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// Задать параметры из объекта данных сохранения
        /// </summary>
        /// <param name="sdo">Объект данных сохранения</param>
        public void TrySetFromSdo(BaseWorkRebarsPositionSdo sdo)
        {
            // Saved counts above the current maximum are rejected as a whole, and the position
            // stays as already calculated.
            if (WidthMaxCount < sdo.FirstLineRebarsCount)
                return;
            if (HeightMaxCount < sdo.SecondLineRebarsCount)
                return;
            // The flag mutes every change handler while the saved state is applied, so the saved
            // spaces are not overwritten by a recalculation.
            _isSetFromSdoInProgress = true;
            try
            {
                // The backing fields are written directly, so no RebarsCount notification fires a
                // CalculateAll that would reset the spaces.
                _widthRebarsCount = sdo.FirstLineRebarsCount;
                _heightRebarsCount = sdo.SecondLineRebarsCount;
                CalculateSpacesByCount();
                // Saved spaces are applied only when their number equals the freshly calculated
                // one. Otherwise the calculated spaces remain.
                if (WidthSpaces.Count == sdo.FirstLineSpaces.Count)
                {
                    for (var i = 0; i < sdo.FirstLineSpaces.Count; i++)
                    {
                        WidthSpaces[i].Space = sdo.FirstLineSpaces[i].Space;
                    }
                }

                if (HeightSpaces.Count == sdo.SecondLineSpaces.Count)
                {
                    for (var i = 0; i < sdo.SecondLineSpaces.Count; i++)
                    {
                        HeightSpaces[i].Space = sdo.SecondLineSpaces[i].Space;
                    }
                }

                CalculateRebarsPosition();
                // Editing spaces is enabled only when there are more than four bars.
                IsEnableEditSpaces = RebarsData.Count > 4;
            }
            finally
            {
                _isSetFromSdoInProgress = false;
            }
        }

        /// <summary>
        /// Выполнить все вычисления
        /// </summary>
        public void CalculateAll(bool resetSpaces)
        {
            try
            {
                // Handlers are detached during the calculation, so the property changes it makes
                // do not start it again.
                Unsubscribe();
                try
                {
                    if (resetSpaces)
                        CalculateSpacesByCount();
                    CalculateRebarsPosition();
                    ColumnReinforcementData?.CalculateReinforcementPercentage();
                }
                finally
                {
                    // Subscribe runs before the event, so handlers are attached again when listeners
                    // react, and also when an exception is thrown.
                    Subscribe();
                }

                Recalculated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Получить объект данных для сохранения в файл
        /// </summary>
        public BaseWorkRebarsPositionSdo GetSaveDataObject() =>
            new()
            {
                DisplaySize = ColumnReinforcementData.ColumnGeometry.DisplaySize,
                FirstLineRebarsCount = WidthRebarsCount,
                FirstLineSpaces = WidthSpaces.Select(s => s.GetSaveDataObject()).ToList(),
                SecondLineRebarsCount = HeightRebarsCount,
                SecondLineSpaces = HeightSpaces.Select(s => s.GetSaveDataObject()).ToList()
            };
        #endregion

        /// <summary>
        /// Инициализация - вычисление данных о позиции рабочей арматуры
        /// </summary>
        public abstract void Initialize();
        /// <summary>
        /// Вычислить положения арматурных стержней и создать данные о них
        /// </summary>
        public abstract void CalculateRebarsPosition();

        /// <summary>
        /// Вычислить расстояния между стержнями в зависимости от кол-ва стержней
        /// </summary>
        public abstract void CalculateSpacesByCount();

        /// <summary>
        /// Создать клона для отката изменений
        /// </summary>
        public abstract object Clone();

        #region Private methods

        private void ColumnReinforcementDataOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isSetFromSdoInProgress)
                return;
            if (_propertiesToRaise.Contains(e.PropertyName))
            {
                // Spaces are reset, so any space edited by hand is lost when the cover changes.
                CalculateAll(true);
            }
        }

        private void WorkingRebarBarTypeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isSetFromSdoInProgress)
                return;
            // Any property change of the working bar type leads to a full recalculation with the
            // spaces reset.
            CalculateAll(true);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isSetFromSdoInProgress)
                return;
            // A substring test: any property whose name contains "RebarsCount" triggers the
            // recalculation, including both width and height counts.
            if (e.PropertyName.Contains("RebarsCount"))
            {
                CalculateAll(true);
            }

            // This is excluded so that setting IsEnableEditSpaces here does not send the handler
            // into a loop on its own notification.
            if (e.PropertyName != "IsEnableEditSpaces")
                if (RebarsData != null)
                    IsEnableEditSpaces = RebarsData.Count > 4;
        }

        private void LineSpacesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added items get a handler. Clear raises Reset, which detaches nothing, so
            // removed spaces stay subscribed.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (SpaceBetweenRods space in e.NewItems)
                {
                    space.PropertyChanged += SpaceOnPropertyChanged;
                }
            }
        }

        private void SpaceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isSetFromSdoInProgress)
                return;
            // A single edited space only moves the bars. It does not recalculate the spaces or the
            // reinforcement percentage.
            if (e.PropertyName == nameof(SpaceBetweenRods.Space))
            {
                CalculateRebarsPosition();
                Recalculated?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Копирование значений из <paramref name="other"/> (что не копируется)
        /// </summary>
        /// <param name="other">Копируемый объект</param>
        public void CopyCollectionValuesFrom(BaseWorkRebarsPosition other)
        {
            // Every item is cloned, so the copy shares no mutable items with the source.
            RebarsData.Clear();
            foreach (WorkRebarData workRebarData in other.RebarsData)
            {
                RebarsData.Add(workRebarData.Clone());
            }

            WidthSpaces.Clear();
            foreach (SpaceBetweenRods space in other.WidthSpaces)
            {
                WidthSpaces.Add(space.Clone());
            }

            HeightSpaces.Clear();
            foreach (SpaceBetweenRods space in other.HeightSpaces)
            {
                HeightSpaces.Add(space.Clone());
            }

            TextBetweenRods.Clear();
            foreach (DrawGeometryText drawGeometryText in other.TextBetweenRods)
            {
                TextBetweenRods.Add(drawGeometryText.Clone());
            }

            RebarNumberText.Clear();
            foreach (DrawGeometryText drawGeometryText in other.RebarNumberText)
            {
                RebarNumberText.Add(drawGeometryText.Clone());
            }
        }

        /// <summary>
        /// Копирование значений из <paramref name="other"/> (без копирования коллекций)
        /// </summary>
        /// <param name="other"></param>
        public void CopyValuePropertiesFrom(BaseWorkRebarsPosition other)
        {
            // The count is set before the maximum. An incoming maximum below that count then clamps
            // it through the WidthMaxCount setter.
            WidthRebarsCount = other.WidthRebarsCount;
            WidthMinCount = other.WidthMinCount;
            WidthMaxCount = other.WidthMaxCount;
            WidthRebarsInterval = other.WidthRebarsInterval;
            WidthRebarsHeader = other.WidthRebarsHeader;
            HeightRebarsCount = other.HeightRebarsCount;
            HeightMinCount = other.HeightMinCount;
            HeightMaxCount = other.HeightMaxCount;
            HeightRebarsInterval = other.HeightRebarsInterval;
            HeightRebarsHeader = other.HeightRebarsHeader;
        }

        /// <summary>
        /// Обновить данные для работы с хомутами при изменении данных об расстоянии и кол-ве рабочих стержней
        /// </summary>
        protected void UpdateRebarDataInTransverseShapes()
        {
            if (ColumnReinforcementData?.TransverseShapesPosition != null)
            {
                foreach (TransverseShape shape in ColumnReinforcementData.TransverseShapesPosition.Shapes)
                {
                    // Covered numbers are swapped for the equal number objects of the new bar
                    // data, so shapes refer to the current instances.
                    for (var i = 0; i < shape.CoveredRodsNumbers.Count; i++)
                    {
                        var coveredRebarNumber = shape.CoveredRodsNumbers[i];
                        var workRebarData = RebarsData.FirstOrDefault(r => r.Number.IsEqualTo(coveredRebarNumber));
                        if (workRebarData != null)
                            shape.CoveredRodsNumbers[i] = workRebarData.Number;
                    }
                }
            }
        }
    }
}
