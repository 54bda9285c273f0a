/*
 * Backs a dialog where the user picks one starting room in Revit for each housing and section
 * pair. The constructor turns the pair strings into PickedRoomPoint items. The pick command then
 * fills each item's room id and location point and enables OK once every item has a point.
 */
namespace dorsaNix.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;
    using Enums;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Models;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls;
    using Utils;

    public class StartNumerateRoomPickerContext : ObservableObject
    {
        private bool _isEnabledOkButton;
        private readonly ModPlusWindow _parentWindow;
        private readonly string _housingParameterName;
        private readonly string _sectionParameterName;
        /// <summary>
        /// Each hsPairs entry is split on the literal ~SPLIT~. An entry without it yields a single
        /// part, and parts[1] then throws.
        /// </summary>
        public StartNumerateRoomPickerContext(ModPlusWindow parentWindow, string housingParameterName, string sectionParameterName, IList<string> hsPairs, NumberingDirection numberingDirection)
        {
            _parentWindow = parentWindow;
            _housingParameterName = housingParameterName;
            _sectionParameterName = sectionParameterName;
            PickedRoomPoints = new List<PickedRoomPoint>();
            foreach (var hsPair in hsPairs)
            {
                var parts = Regex.Split(hsPair, "~SPLIT~");

                PickedRoomPoints.Add(new PickedRoomPoint(parts[0], parts[1], numberingDirection));
            }
        }

        public List<PickedRoomPoint> PickedRoomPoints { get; }

        public bool IsEnabledOkButton
        {
            get => _isEnabledOkButton;
            set
            {
                if (_isEnabledOkButton == value)
                    return;
                _isEnabledOkButton = value;
                OnPropertyChanged();
            }
        }

        public ICommand PickRoomCommand => new RelayCommand<PickedRoomPoint>(point =>
        {
            try
            {
                // The dialog is hidden during the pick so the Revit view can be clicked. It is
                // shown again as modal after success, cancel and error alike.
                _parentWindow.Hide();
                // The selection filter receives both parameter names and this point's housing and
                // section values, which limit which elements can be picked.
                var roomReference = RevitInterop.UiDocument.Selection.PickObject(ObjectType.Element, new NumeratePickRoomSelectionFilter(
                    _housingParameterName, _sectionParameterName, point.Housing, point.Section));
                var room = RevitInterop.Document.GetElement(roomReference);
                point.SelectedRoom = $"Id: {room.Id}";
                // Location is cast to LocationPoint; an element with another location kind throws
                // here and ends in the general handler.
                point.LocationPoint = ((LocationPoint) room.Location).Point;
                IsEnabledOkButton = PickedRoomPoints.All(p => p.LocationPoint != null);
                ModPlus.ShowModal(_parentWindow);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                ModPlus.ShowModal(_parentWindow);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                ModPlus.ShowModal(_parentWindow);
            }
        });
    }
}
