using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModPlusAPI.Mvvm;
using elraBex.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.SaveDataObjects;
using Reinforcement.Common.Models.WorkRebarsPosition;
using elraBex.Models.ReinforcementAdvancedData;
using elraBex.Models.TransverseShapes;
using ModPlusAPI.Windows;

namespace elraBex.Models.WorkRebarsPosition;

/// <summary>
/// Holds the layout of working bars across the section's width and height. Changes to counts,
/// covers, bar types or spaces trigger recalculation.
/// </summary>
public abstract class BaseWorkRebarsPosition : ObservableObject, IWorkRebarsPosition, ICloneable
{
    private int _widthRebarsCount;
    private int _heightRebarsCount;
    private int _widthMinCount;
    private int _widthMaxCount;
    private int _heightMinCount;
    private int _heightMaxCount;
    private bool _isEnableEditSpaces;

    /// <summary>
    /// Only changes to these reinforcement-data properties force a full recalculation.
    /// </summary>
    private readonly string[] _propertiesToRaise = new[]
    {
        nameof(BeamReinforcementData.BottomWorkingRebarCover),
        nameof(BeamReinforcementData.TopWorkingRebarCover),
        nameof(BeamReinforcementData.SideWorkingRebarCover),
        nameof(BeamReinforcementData.WorkingRebarAnotherDiameterOnTop)
    };
    /// <summary>
    /// This is set while saved settings are applied, so that every handler skips recalculation
    /// until the whole state has been restored.
    /// </summary>
    private bool _isSetFromSdoInProgress;

    /// <summary>
    /// Init
    /// </summary>
    protected BaseWorkRebarsPosition()
    {
        RebarsData = [];
        WidthSpaces = [];
        // Spaces added to either collection are hooked so that editing a space moves the bars.
        WidthSpaces.CollectionChanged += LineSpacesOnCollectionChanged;
        HeightSpaces = [];
        HeightSpaces.CollectionChanged += LineSpacesOnCollectionChanged;
        TextBetweenRods = [];
        RebarNumberText = [];
    }

    /// <summary>
    /// Init
    /// </summary>
    protected BaseWorkRebarsPosition(BeamReinforcementData beamReinforcementData)
        : this()
    {
        BeamReinforcementData = beamReinforcementData;
    }

    /// <summary>
    /// Recalculate all done
    /// </summary>
    public event EventHandler Recalculated;

    /// <summary>
    /// Beam reinforcement data
    /// </summary>
    public BeamReinforcementData BeamReinforcementData { get; set; }
        
    /// <inheritdoc/>
    public bool IsValid { get; set; }

    /// <summary>
    /// A flag indicating that spacing between bars can be edited.
    /// </summary>
    public bool CanEditSpaces { get; set; }
    
    /// <summary>
    /// Flag определяющий, что возможно отредактировать промежутки между прутами
    /// </summary>
    public bool IsEnableEditSpaces
    {
        get => _isEnableEditSpaces;
        set
        {
            _isEnableEditSpaces = value;
            OnPropertyChanged();
        }
    }

    #region Работающая арматура

    /// <summary>
    /// Rebars data
    /// </summary>
    public List<WorkRebarData> RebarsData { get; }

    /// <summary>
    /// Количество по ширине
    /// </summary>
    public int WidthRebarsCount
    {
        get => _widthRebarsCount;
        set
        {
            _widthRebarsCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Заголовок выделенного столбца
    /// </summary>
    public string WidthRebarsHeader { get; set; }

    /// <summary>
    /// Интервал между соседними прутами количество по ширине
    /// </summary>
    public int WidthRebarsInterval { get; set; }

    /// <summary>
    /// Минимальное число рядов стержней по ширине
    /// </summary>
    public int WidthMinCount
    {
        get => _widthMinCount;
        set
        {
            _widthMinCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Максимальное количество по ширине
    /// </summary>
    public int WidthMaxCount
    {
        get => _widthMaxCount;
        set
        {
            // Lowering the maximum below the current count clamps the count down to it. Otherwise
            // the count is left alone.
            var needSet = value < _widthRebarsCount;
            _widthMaxCount = value;

            OnPropertyChanged();
            if (needSet)
                WidthRebarsCount = value;
        }
    }

    /// <summary>
    /// Список промежутков между прутами по ширине
    /// </summary>
    public ObservableCollection<SpaceBetweenRods> WidthSpaces { get; }

    /// <summary>
    /// Показывать ряды стержней по высоте (у прямоугольного сечения балки - всегда)
    /// </summary>
    public bool IsVisibleHeightRebars { get; set; } = true;

    /// <summary>
    /// Количество по высоте
    /// </summary>
    public int HeightRebarsCount
    {
        get => _heightRebarsCount;
        set
        {
            _heightRebarsCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Заголовок выделенного столбца
    /// </summary>
    public string HeightRebarsHeader { get; set; }

    /// <summary>
    /// Интервал между соседними прутами количество по высоте
    /// </summary>
    public int HeightRebarsInterval { get; set; }
        
    /// <summary>
    /// Минимальное число рядов стержней по высоте
    /// </summary>
    public int HeightMinCount
    {
        get => _heightMinCount;
        set
        {
            _heightMinCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Максимальное количество по высоте
    /// </summary>
    public int HeightMaxCount
    {
        get => _heightMaxCount;
        set
        {
            var needSet = value < _heightRebarsCount;
            _heightMaxCount = value;

            OnPropertyChanged();
            if (needSet)
                HeightRebarsCount = value;
        }
    }

    /// <summary>
    /// Список промежутков между прутами по высоте
    /// </summary>
    public ObservableCollection<SpaceBetweenRods> HeightSpaces { get; }

    /// <summary>
    /// Тексты между прутами
    /// </summary>
    public ObservableCollection<DrawGeometryText> TextBetweenRods { get; }

    /// <summary>
    /// Тексты номеров рабочей арматуры
    /// </summary>
    public ObservableCollection<DrawGeometryText> RebarNumberText { get; }

    /// <summary>
    /// Команда пересчета
    /// </summary>
    public ICommand CalculateAllCommand => new RelayCommand(() => CalculateAll(true));

    #endregion

    /// <summary>
    /// Подписаться на события
    /// </summary>
    public void Subscribe()
    {
        BeamReinforcementData.PropertyChanged += BeamReinforcementDataOnPropertyChanged;
        BeamReinforcementData.WorkingRebarBarType.PropertyChanged += WorkingRebarBarTypeOnPropertyChanged;
        BeamReinforcementData.WorkingRebarTopDiameter.PropertyChanged += WorkingRebarBarTypeOnPropertyChanged;
        PropertyChanged += OnPropertyChanged;
    }

    /// <summary>
    /// Отписаться от событий
    /// </summary>
    public void Unsubscribe()
    {
        BeamReinforcementData.PropertyChanged -= BeamReinforcementDataOnPropertyChanged;
        BeamReinforcementData.WorkingRebarBarType.PropertyChanged -= WorkingRebarBarTypeOnPropertyChanged;
        BeamReinforcementData.WorkingRebarTopDiameter.PropertyChanged -= WorkingRebarBarTypeOnPropertyChanged;
        PropertyChanged -= OnPropertyChanged;
    }
        
    /// <summary>
    /// Try set work rebars position from sdo
    /// </summary>
    /// <param name="sdo">Sdo from property palette</param>
    public void TrySetFromSdo(BaseWorkRebarsPositionSdo sdo)
    {
        // Saved counts above the current maxima are ignored entirely, and the current layout is
        // kept.
        if (WidthMaxCount < sdo.FirstLineRebarsCount
            || HeightMaxCount < sdo.SecondLineRebarsCount)
            return;
            
        _isSetFromSdoInProgress = true;

        try
        {
            // The backing fields are written directly, so no change notice fires for the restored
            // counts.
            _widthRebarsCount = sdo.FirstLineRebarsCount;
            _heightRebarsCount = sdo.SecondLineRebarsCount;
            CalculateSpacesByCount();

            // Saved spaces are applied only when their number matches the freshly computed layout.
            // Otherwise the computed spaces stay.
            if (WidthSpaces.Count == sdo.FirstLineSpaces.Count)
            {
                for (int i = 0; i < sdo.FirstLineSpaces.Count; i++)
                {
                    WidthSpaces[i].Space = sdo.FirstLineSpaces[i].Space;
                }
            }

            if (HeightSpaces.Count == sdo.SecondLineSpaces.Count)
            {
                for (int i = 0; i < sdo.SecondLineSpaces.Count; i++)
                {
                    HeightSpaces[i].Space = sdo.SecondLineSpaces[i].Space;
                }
            }

            CalculateRebarsPosition();
            // Spaces are editable only when there are more than four bars.
            IsEnableEditSpaces = RebarsData.Count > 4;
        }
        finally
        {
            _isSetFromSdoInProgress = false;
        }
    }

    /// <summary>
    /// Calculate all
    /// </summary>
    /// <param name="resetSpaces">Reset spaces calculation</param>
    public void CalculateAll(bool resetSpaces)
    {
        try
        {
            // Handlers are detached during the recalculation so that its own property changes do
            // not re-enter it. They are attached again afterwards, even if an exception is
            // thrown first.
            Unsubscribe();
            try
            {
                // Passing false keeps the user's edited spaces and only repositions the bars.
                if (resetSpaces) CalculateSpacesByCount();
                CalculateRebarsPosition();
                BeamReinforcementData?.CalculateReinforcementPercentage();
            }
            finally
            {
                Subscribe();
            }

            Recalculated?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception exception)
        {
            // Errors are shown to the user rather than rethrown.
            ExceptionBox.ShowInExceptionBox(exception);
        }
    }
    
    /// <summary>
    /// Get save data object from instance
    /// </summary>
    public BaseWorkRebarsPositionSdo GetSaveDataObject() => new()
    {
        DisplaySize = BeamReinforcementData.BeamGeometry.DisplaySize,
        FirstLineRebarsCount = WidthRebarsCount,
        FirstLineSpaces = WidthSpaces.Select(s => s.GetSaveDataObject()).ToList(),
        SecondLineRebarsCount = HeightRebarsCount,
        SecondLineSpaces = HeightSpaces.Select(s => s.GetSaveDataObject()).ToList()
    };

    /// <summary>
    /// Обработчик события на изменение свойств в PropertyChanged из ReinforcementData
    /// </summary>
    private void BeamReinforcementDataOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_isSetFromSdoInProgress)
            return;

        // Other properties of the reinforcement data do not affect the bar layout.
        if (_propertiesToRaise.Contains(e.PropertyName))
        {
            CalculateAll(true);
        }
    }

    /// <summary>
    /// Обработчик события на изменение арматуры из ReinforcementData
    /// </summary>
    private void WorkingRebarBarTypeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_isSetFromSdoInProgress)
            return;

        CalculateAll(true);
    }

    /// <summary>
    /// Обработчик события на изменение собственных свойств PropertyChanged
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_isSetFromSdoInProgress)
            return;

        // This matches both WidthRebarsCount and HeightRebarsCount, and a count change resets all
        // spaces.
        if (e.PropertyName.Contains("RebarsCount"))
        {
            CalculateAll(true);
        }

        // if any other property changed - update the spaces editing flag
        if (e.PropertyName != nameof(IsEnableEditSpaces) && RebarsData != null)
            IsEnableEditSpaces = RebarsData.Count > 4;
    }

    /// <summary>
    /// Only Add is handled. Removed spaces keep their handler.
    /// </summary>
    private void LineSpacesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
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

        if (e.PropertyName == nameof(SpaceBetweenRods.Space))
        {
            // A space edit repositions the bars without resetting spaces or recomputing the
            // reinforcement percentage.
            CalculateRebarsPosition();
            Recalculated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Calculate positions based on parameters
    /// </summary>
    public abstract void Initialize();

    /// <summary>
    /// Calculate positions of work rebars
    /// </summary>
    public abstract void CalculateRebarsPosition();

    /// <summary>
    /// Calculate spaces by rebars count
    /// </summary>
    public abstract void CalculateSpacesByCount();

    /// <inheritdoc/>
    public abstract object Clone();

    /// <summary>
    /// Copy values from
    /// </summary>
    /// <param name="other">Copy from</param>
    public void CopyCollectionValuesFrom(BaseWorkRebarsPosition other)
    {
        // The items are cloned so that the two positions share no mutable bar, space or text
        // objects.
        RebarsData.Clear();
        foreach (WorkRebarData rebarData in other.RebarsData)
        {
            RebarsData.Add(rebarData.Clone());
        }

        WidthSpaces.Clear();
        foreach (SpaceBetweenRods spaceBetweenRods in other.WidthSpaces)
        {
            WidthSpaces.Add(spaceBetweenRods.Clone());
        }

        HeightSpaces.Clear();
        foreach (SpaceBetweenRods spaceBetweenRods in other.HeightSpaces)
        {
            HeightSpaces.Add(spaceBetweenRods.Clone());
        }

        TextBetweenRods.Clear();
        foreach (var drawGeometryText in other.TextBetweenRods)
        {
            TextBetweenRods.Add(drawGeometryText.Clone());
        }

        RebarNumberText.Clear();
        foreach (var drawGeometryText in other.RebarNumberText)
        {
            RebarNumberText.Add(drawGeometryText.Clone());
        }
    }

    /// <summary>
    /// Copy value properties from
    /// </summary>
    /// <param name="other">Copy from</param>
    public void CopyValuePropertiesFrom(BaseWorkRebarsPosition other)
    {
        // Setters run in this order. Setting a maximum lower than the count just copied clamps the
        // count again, and each count change raises notices that can trigger recalculation while
        // subscribed.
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
    /// Set WorkRebarData from work rebar data to transverse rebar data
    /// </summary>
    protected void UpdateRebarDataInTransverseShapes()
    {
        // Shapes keep bar numbers of their own. Each one is replaced by the matching number object
        // from the current bar data, so the shapes refer to the live instances.
        if (BeamReinforcementData?.TransverseShapesPosition != null)
        {
            foreach (TransverseShape transverseShape in BeamReinforcementData.TransverseShapesPosition.Shapes)
            {
                for (int i = 0; i < transverseShape.CoveredRodsNumbers.Count; i++)
                {
                    WorkRebarNumber coveredRebarNumber = transverseShape.CoveredRodsNumbers[i];

                    WorkRebarData realRebar =
                        RebarsData.FirstOrDefault(r => r.Number.IsEqualTo(coveredRebarNumber));
                    // Numbers with no matching bar are left unchanged.
                    if (realRebar != null)
                        transverseShape.CoveredRodsNumbers[i] = realRebar.Number;
                }
            }
        }
    }
}
