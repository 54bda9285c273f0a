/*
 * Manages which finishing elements (floors, walls, baseboards, ceilings) are linked to rooms, with
 * the links kept in each room's extensible storage through ExtensibleStorageService.
 * SelectFinishingCommand gathers rooms in one of four ways, collects the stored element IDs for
 * the checked categories and makes them the current Revit selection.
 * AddFinishingElementForRoomCommand and RemoveFinishingElementsForRoomCommand hide the window, ask
 * the user to pick one room and then elements, and change that room's stored lists inside one
 * transaction. Each command body runs through RenbeRiaEvent.Run and ends by showing the modeless
 * window again, so the window field is state shared by all three flows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using renreRa.Enums;
using renreRa.Factories;
using renreRa.SelectionFilters;
using renreRa.Services;
using renreRa.Views;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;
using Wall = Autodesk.Revit.DB.Wall;

namespace renreRa.ViewModels
{
    /// <summary>
    /// Binds the four category checkboxes, the pre-selected-rooms option and three commands. The
    /// category flags live in the user config rather than in fields, while the window reference and
    /// the rooms captured at construction stay fixed for the object's lifetime.
    /// </summary>
    public class FinishingManageViewModel : ObservableObject
    {
        /// <summary>
        /// The window this view model drives; commands hide it before picking in Revit and show it
        /// again modelessly in their finally blocks.
        /// </summary>
        private readonly FinishingManageWindow _finishingManageWindow;
        /// <summary>
        /// Rooms captured once in the constructor from the document's pre-selection. They are used
        /// only by SelectionMethod.PreSelectionRooms and never refreshed, so later changes to the
        /// Revit selection are not seen.
        /// </summary>
        private readonly IList<Room> _preSelectedRooms;
        /// <summary>
        /// Backs the four Filter* properties.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private readonly UIApplication _uiApplication;
        private bool _isVisiblePreSelectedRoomsCommand;

        /// <summary>
        /// Win32 call used after a selection command to bring the Revit main window to the front,
        /// so focus leaves the modeless window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public FinishingManageViewModel(FinishingManageWindow win)
        {
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _uiApplication = ModPlus.UiApplication;
            // Read before the window is shown, so the count in the header reflects what was
            // selected when the window opened.
            _preSelectedRooms = RevitDataFactory.GetPreSelectedRooms(_uiApplication.ActiveUIDocument.Document);
            // The null check covers a factory result of no list, and an empty list is treated the
            // same way: the option is hidden and the header left empty. Example: three
            // pre-selected rooms give the t24 text followed by " (3)".
            if (_preSelectedRooms != null && _preSelectedRooms.Any())
            {
                IsVisiblePreSelectedRoomsCommand = true;
                PreSelectedRoomsCommandHeader =
                    $"{ModPlusAPI.Language.GetItem("t24")} ({_preSelectedRooms.Count})";
            }
            else
            {
                IsVisiblePreSelectedRoomsCommand = false;
                PreSelectedRoomsCommandHeader = string.Empty;
            }

            _finishingManageWindow = win;
        }

        /// <summary>
        /// Отделка полов
        /// </summary>
        public bool FilterFloors
        {
            // There is no backing field: every read and write goes through _userConfigFileUtils
            // under the key FilterFloors, with true passed as the first argument of GetValue. No
            // PropertyChanged is raised here.
            get => _userConfigFileUtils.GetValue(true, "FilterFloors");
            set => _userConfigFileUtils.SetValue(value, "FilterFloors");
        }

        /// <summary>
        /// Отделка стен
        /// </summary>
        public bool FilterWalls
        {
            // Same pattern as FilterFloors, keyed FilterWalls.
            get => _userConfigFileUtils.GetValue(true, "FilterWalls");
            set => _userConfigFileUtils.SetValue(value, "FilterWalls");
        }

        /// <summary>
        /// Отделка плинтусов
        /// </summary>
        public bool FilterBaseboards
        {
            // Same pattern as FilterFloors, keyed FilterBaseboards.
            get => _userConfigFileUtils.GetValue(true, "FilterBaseboards");
            set => _userConfigFileUtils.SetValue(value, "FilterBaseboards");
        }

        /// <summary>
        /// Отделка потолков
        /// </summary>
        public bool FilterCeilings
        {
            // Same pattern as FilterFloors, keyed FilterCeilings.
            get => _userConfigFileUtils.GetValue(true, "FilterCeilings");
            set => _userConfigFileUtils.SetValue(value, "FilterCeilings");
        }

        public bool IsVisiblePreSelectedRoomsCommand
        {
            get => _isVisiblePreSelectedRoomsCommand;
            // Set only from the constructor and after a successful selection; the equality check
            // avoids a redundant change notification.
            private set
            {
                if (value == _isVisiblePreSelectedRoomsCommand)
                    return;
                _isVisiblePreSelectedRoomsCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed at construction; it is not updated when the option is later hidden.
        /// </summary>
        public string PreSelectedRoomsCommandHeader { get; }

        /// <summary>Выбор отделки, комнат с отделкой или помещений</summary>
        public ICommand SelectFinishingCommand
        {
            get
            {
                // A new RelayCommand is built on every read of the property; the command parameter
                // is the SelectionMethod chosen in the view.
                return new RelayCommand<SelectionMethod>(
                    sm =>
                        RenbeRiaEvent.Run(() =>
                        {
                            // Revit's OperationCanceledException, raised when the user cancels a
                            // pick, is swallowed by the first catch so that cancelling shows no
                            // error.
                            try
                            {
                                var rooms = GetRoomsByIndex(sm);
                                // With no rooms found, the current Revit selection is left
                                // untouched.
                                if (rooms.Any())
                                {
                                    SelectFinishing(rooms);

                                    // Once the Revit selection has been replaced, the
                                    // pre-selected-rooms option is hidden; nothing in this class
                                    // sets it back to true.
                                    if (IsVisiblePreSelectedRoomsCommand)
                                        IsVisiblePreSelectedRoomsCommand = false;
                                }
                            }
                            catch (OperationCanceledException)
                            {
                            }
                            catch (Exception exception)
                            {
                                exception.ShowInExceptionBox();
                            }
                            finally
                            {
                                // GetRoomsByIndex hides the window for PickRooms, so it is
                                // re-shown here on every path, including cancel and error.
                                if (!_finishingManageWindow.IsVisible)
                                {
                                    ModPlus.ShowModeless(_finishingManageWindow);
                                }

                                // A zero handle means none was obtained, so the foreground call is
                                // skipped.
                                var handle = ModPlus.GetRevitWindowHandle();
                                if (handle != IntPtr.Zero)
                                {
                                    SetForegroundWindow(handle);
                                }
                            }
                        }),
                    _ => CanExecuteSelectFinishingCommand());
            }
        }

        public ICommand AddFinishingElementForRoomCommand
        {
            get
            {
                // Built anew on each property read, like SelectFinishingCommand, but it takes no
                // parameter.
                return new RelayCommand(
                    () => RenbeRiaEvent.Run(() =>
                    {
                        try
                        {
                            // Hidden so the user can pick in the Revit view. The finally block
                            // shows it again whether the flow ends normally, by cancel, by error
                            // or by the early return below.
                            _finishingManageWindow.Hide();

                            var doc = _uiApplication.ActiveUIDocument.Document;
                            // PickObject throws OperationCanceledException on Esc, which ends the
                            // flow through the empty catch with nothing changed.
                            var parentRoomReference = _uiApplication.ActiveUIDocument.Selection.PickObject(
                                ObjectType.Element,
                                new RoomSelectionFilter(),
                                Language.GetItem("t84"));

                            System.Threading.Thread.Sleep(500);

                            var parentRoomElement = doc.GetElement(parentRoomReference);

                            // This return still runs the finally block, so the window reappears.
                            if (parentRoomElement is null)
                                return;

                            // All ten stored ID lists of the chosen room are read so that elements
                            // already linked to it, in any category, can be kept out of the next
                            // pick.
                            var roomFloorElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Floor);
                            var roomFloorManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.FloorManual);
                            var floorUnderWallsElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.FloorUnderWalls);
                            var floorAboveWallsElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.FloorAboveWalls);
                            var wallElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Wall);
                            var wallManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.WallManual);
                            var ceilingElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Ceiling);
                            var ceilingManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.CeilingManual);
                            var baseboardElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Baseboard);
                            var baseboardManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.BaseboardManual);

                            var disallowedIds = roomFloorElementIds
                                .Concat(roomFloorManualElementIds)
                                .Concat(floorUnderWallsElementIds)
                                .Concat(floorAboveWallsElementIds)
                                .Concat(wallElementIds)
                                .Concat(wallManualElementIds)
                                .Concat(ceilingElementIds)
                                .Concat(ceilingManualElementIds)
                                .Concat(baseboardElementIds)
                                .Concat(baseboardManualElementIds)
                                .ToList();

                            // The combined list is handed to the selection filter as
                            // DisallowedElementIds; an element stored under two categories simply
                            // appears twice in it.
                            var filter = new FinishingElementsSelectionFilter
                            {
                                DisallowedElementIds = disallowedIds
                            };

                            var pickedReferences = _uiApplication.ActiveUIDocument.Selection.PickObjects(
                                ObjectType.Element,
                                filter,
                                Language.GetItem("t65"));

                            var pickedElements = pickedReferences.Select(doc.GetElement).ToList();

                            // Threshold from NumericExtensions.MmToFt(80), compared directly with
                            // wall heights read through WALL_USER_HEIGHT_PARAM.
                            var heightFt80 = NumericExtensions.MmToFt(80);

                            // The && short-circuits: the yes/no question is asked only when at
                            // least one picked wall passes IsLowWall. No low walls, or a "no"
                            // answer, leaves useWallAsBaseboard false.
                            var useWallAsBaseboard = pickedElements.OfType<Wall>().Any(IsLowWall) &&
                                                     MessageBox.ShowYesNo(Language.GetItem("msg36"),
                                                         MessageBoxIcon.Question);

                            // All storage writes for this pick happen in one transaction,
                            // committed only after the loop. An exception before Commit leaves the
                            // document unchanged when the transaction is disposed.
                            using (var t = new Transaction(doc, Language.GetItem("t78")))
                            {
                                t.Start();
                                foreach (var element in pickedElements)
                                {
                                    switch (element)
                                    {
                                        // Floors picked by hand always go to FloorManual; the
                                        // Floor, FloorUnderWalls and FloorAboveWalls lists are not
                                        // written here.
                                        case Floor _:
                                            ExtensibleStorageService.AddElementIdInExtStorage(
                                                parentRoomElement,
                                                BuildingElementType.FloorManual,
                                                element.Id);
                                            break;
                                        case Wall wall:
                                            // Classification by height h. If h is at or below the
                                            // MmToFt(80) value, the wall is always a baseboard. If
                                            // h is above that value and up to MmToFt(200), it is a
                                            // baseboard only if the user answered yes. Any taller
                                            // wall goes to WallManual. At exactly the MmToFt(80)
                                            // value both tests agree, so the answer does not
                                            // matter there.
                                            if (GetWallHeight(wall) <= heightFt80 ||
                                                (useWallAsBaseboard && IsLowWall(wall)))
                                            {
                                                ExtensibleStorageService.AddElementIdInExtStorage(
                                                    parentRoomElement,
                                                    BuildingElementType.BaseboardManual,
                                                    element.Id);
                                            }
                                            else
                                            {
                                                ExtensibleStorageService.AddElementIdInExtStorage(
                                                    parentRoomElement,
                                                    BuildingElementType.WallManual,
                                                    element.Id);
                                            }

                                            break;
                                        case Ceiling _:
                                            ExtensibleStorageService.AddElementIdInExtStorage(
                                                parentRoomElement,
                                                BuildingElementType.CeilingManual,
                                                element.Id);
                                            break;
                                        default:
                                            return;
                                    }

                                    // Besides being added to the room's list, each linked element
                                    // records the room's ID under ModPlus_renreRa_ParentRoomId.
                                    // Linking the same element to another room later calls this
                                    // again for that element.
                                    ExtensibleStorageService.SetElementIdInExtStorage(
                                        element,
                                        "ModPlus_renreRa_ParentRoomId",
                                        parentRoomElement.Id);
                                }

                                t.Commit();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception exception)
                        {
                            exception.ShowInExceptionBox();
                        }
                        finally
                        {
                            // Unlike SelectFinishingCommand, this path re-shows the window without
                            // calling SetForegroundWindow.
                            ModPlus.ShowModeless(_finishingManageWindow);
                        }
                    }));
            }
        }

        public ICommand RemoveFinishingElementsForRoomCommand
        {
            get
            {
                // Built anew on each property read; the flow mirrors
                // AddFinishingElementForRoomCommand up to the element pick.
                return new RelayCommand(() =>
                    RenbeRiaEvent.Run(() =>
                    {
                        try
                        {
                            // Hidden for picking and re-shown in the finally block on every exit
                            // path, including the early return for a missing room.
                            _finishingManageWindow.Hide();

                            var doc = _uiApplication.ActiveUIDocument.Document;
                            var parentRoomReference = _uiApplication.ActiveUIDocument.Selection.PickObject(
                                ObjectType.Element,
                                new RoomSelectionFilter(),
                                Language.GetItem("t84"));

                            System.Threading.Thread.Sleep(500);

                            var parentRoomElement = doc.GetElement(parentRoomReference);

                            if (parentRoomElement is null)
                                return;

                            // The same ten lists are read as in the add command, but here they are
                            // kept separate because each picked ID is later tested against each
                            // list.
                            var floorElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Floor);
                            var floorManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.FloorManual);
                            var floorUnderWallsElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.FloorUnderWalls);
                            var floorAboveWallsElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.FloorAboveWalls);
                            var wallElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Wall);
                            var wallManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.WallManual);
                            var ceilingElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Ceiling);
                            var ceilingManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.CeilingManual);
                            var baseboardElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.Baseboard);
                            var baseboardManualElementIds = ExtensibleStorageService.GetElementIdsInExtStorage(parentRoomElement, BuildingElementType.BaseboardManual);

                            var allowedElementIds = floorElementIds
                                .Concat(floorManualElementIds)
                                .Concat(floorUnderWallsElementIds)
                                .Concat(floorAboveWallsElementIds)
                                .Concat(wallElementIds)
                                .Concat(wallManualElementIds)
                                .Concat(ceilingElementIds)
                                .Concat(ceilingManualElementIds)
                                .Concat(baseboardElementIds)
                                .Concat(baseboardManualElementIds)
                                .ToList();

                            // Passed as AllowedElementIds so that the pick works against the
                            // elements already stored for this room.
                            var filter = new FinishingElementsSelectionFilter { AllowedElementIds = allowedElementIds };
                            var pickedReferences = _uiApplication.ActiveUIDocument.Selection.PickObjects(
                                ObjectType.Element,
                                filter,
                                Language.GetItem("t66"));

                            using (var t = new Transaction(doc, Language.GetItem("t80")))
                            {
                                t.Start();
                                // IDs come straight from the references, so removal needs no
                                // GetElement call.
                                foreach (var id in pickedReferences.Select(r => r.ElementId))
                                {
                                    // Every list is tested independently with no else. An ID
                                    // stored under several types, for example both Wall and
                                    // WallManual, is therefore removed from each of them.
                                    // List.Contains is linear, so each picked ID costs one scan of
                                    // each list.
                                    if (floorElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.Floor, id);
                                    if (floorManualElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.FloorManual, id);
                                    if (floorAboveWallsElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.FloorAboveWalls, id);
                                    if (floorUnderWallsElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.FloorUnderWalls, id);

                                    if (wallElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.Wall, id);
                                    if (wallManualElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.WallManual, id);

                                    if (ceilingElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.Ceiling, id);
                                    if (ceilingManualElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.CeilingManual, id);

                                    if (baseboardElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.Baseboard, id);
                                    if (baseboardManualElementIds.Contains(id))
                                        ExtensibleStorageService.RemoveElementId(
                                            parentRoomElement, BuildingElementType.BaseboardManual, id);
                                }

                                // Only the room's lists change; the ModPlus_renreRa_ParentRoomId
                                // value written on the element by the add command is left as it
                                // was.
                                t.Commit();
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception exception)
                        {
                            exception.ShowInExceptionBox();
                        }
                        finally
                        {
                            ModPlus.ShowModeless(_finishingManageWindow);
                        }
                    }));
            }
        }

        /// <summary>
        /// Высота стены в футах
        /// </summary>
        /// <param name="wall">Стена</param>
        private static double GetWallHeight(Wall wall)
        {
            // Returns the raw double of the wall's user height parameter, in Revit's internal
            // length unit of feet.
            return wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
        }

        private static bool IsLowWall(Wall wall)
        {
            // The range is inclusive: a wall whose height equals either the MmToFt(80) value or
            // the MmToFt(200) value counts as low.
            var height = GetWallHeight(wall);
            return height >= NumericExtensions.MmToFt(80) && height <= NumericExtensions.MmToFt(200);
        }

        /// <summary>
        /// Used as the CanExecute of SelectFinishingCommand. Because the flags are read from config
        /// on each evaluation, the result follows the current checkbox values.
        /// </summary>
        private bool CanExecuteSelectFinishingCommand()
        {
            // Должны быть выбраны флажки в соответствии с задачей
            return FilterFloors || FilterWalls || FilterBaseboards || FilterCeilings;
        }

        /// <summary>
        /// Maps the SelectionMethod parameter to a room list. Only PickRooms interacts with the
        /// user, so only it hides the window first, relying on the caller's finally to show it
        /// again. An unlisted enum value throws ArgumentOutOfRangeException, which the command
        /// reports in the exception box.
        /// </summary>
        private List<Room> GetRoomsByIndex(SelectionMethod selectionMethod)
        {
            List<Room> rooms;
            switch (selectionMethod)
            {
                case SelectionMethod.AllRooms:
                    rooms = RevitDataFactory.GetAllRooms(ModPlus.UiApplication.ActiveUIDocument.Document).ToList();
                    break;
                case SelectionMethod.AllRoomFromView:
                    rooms = RevitDataFactory.GetRoomsOnView().ToList();
                    break;
                case SelectionMethod.PickRooms:
                    _finishingManageWindow.Hide();
                    rooms = RevitDataFactory.PickRooms().ToList();
                    break;
                case SelectionMethod.PreSelectionRooms:
                    // Copies the list captured in the constructor rather than reading the current
                    // Revit selection.
                    rooms = _preSelectedRooms.ToList();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return rooms;
        }

        /// <summary>
        /// Gathers IDs room by room in the order floors, walls, baseboards, ceilings, then replaces
        /// the whole Revit selection in one SetElementIds call. IDs are not deduplicated, so an
        /// element stored for two rooms appears twice. Each flag is read from config once per room.
        /// </summary>
        private void SelectFinishing(IList<Room> rooms)
        {
            var roomElementIds = new List<ElementId>();
            foreach (var room in rooms)
            {
                // Floors cover the FloorAboveWalls and FloorUnderWalls lists as well as Floor and
                // FloorManual.
                if (FilterFloors)
                {
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Floor));
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.FloorManual));
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.FloorAboveWalls));
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.FloorUnderWalls));
                }

                if (FilterWalls)
                {
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Wall));
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.WallManual));
                }

                if (FilterBaseboards)
                {
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Baseboard));
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.BaseboardManual));
                }

                if (FilterCeilings)
                {
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.Ceiling));
                    roomElementIds.AddRange(ExtensibleStorageService.GetElementIdsInExtStorage(room, BuildingElementType.CeilingManual));
                }
            }

            // Also called when no IDs were gathered, in which case the current selection is
            // cleared.
            ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(roomElementIds);
        }
    }
}
