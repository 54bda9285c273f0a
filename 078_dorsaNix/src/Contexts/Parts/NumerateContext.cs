/*
 * Runs the apartment numbering step of the plugin window. It builds a list of writable string room
 * parameters that can receive a flat number, and checks that the housing and section parameters
 * named in the numbering settings exist on rooms. It then numbers flats either along a picked
 * curve or from picked start rooms. Numerate runs inside a Revit event, collects flats from the
 * model or the active view, passes them to NumerateService inside one transaction, and refills
 * Flats sorted by housing, section and number. The chosen target parameter is written both to App
 * and to the configuration's numbering settings. Initialization must run after the configuration
 * exists, or no target parameters are offered.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using dorsaNix.DefinedData;
using dorsaNix.Enums;
using dorsaNix.Models;
using dorsaNix.Services;
using dorsaNix.Utils;
using dorsaNix.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace dorsaNix.Contexts.Parts
{
    /// <summary>
    /// Часть контекста, отвечающая за нумерацию
    /// </summary>
    internal class NumerateContext : FlatsPartContext
    {
        /// <summary>
        /// Backing field for NumerateByCurve. False selects numbering from start rooms or from the
        /// settings' start rule instead of along a curve.
        /// </summary>
        private bool _numerateByCurve;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumerateContext"/> class.
        /// </summary>
        /// <param name="mainContext">Главный контект</param>
        public NumerateContext(MainContext mainContext)
            : base(mainContext)
        {
            // Filled with the parameter names of a single sample room, the first one found in the
            // model. If the model has no rooms, the set stays empty.
            ParametersToAddToNumber = new HashSet<string>();
            var room = ElementSelectorService.GetRooms(ViewOrModel.Model).FirstOrDefault();
            if (room != null)
            {
                foreach (Parameter parameter in
                    new List<Parameter>(room.Parameters.OfType<Parameter>())
                    .OrderBy(p => p.Definition.Name, new OrdinalStringComparer()))
                {
                    ParametersToAddToNumber.Add(parameter.Definition.Name);
                }
            }

            // Stays empty until Initialization calls FillTargetParameters.
            AllowableParameters = new ObservableCollection<UsedParameter>();
        }

        /// <summary>
        /// Допустимые для выбора параметры
        /// </summary>
        public ObservableCollection<UsedParameter> AllowableParameters { get; }

        /// <summary>
        /// Параметр для записи номера квартиры
        /// </summary>
        public UsedParameter NumerateTargetParameter
        {
            get => App.NumerateTargetParameter;
            set
            {
                // Returns early when the value equals the current one, so the configuration is not
                // rewritten and no change is raised. When the current value is null, the
                // assignment always proceeds, even for null.
                if (App.NumerateTargetParameter != null && App.NumerateTargetParameter.Equals(value)) return;
                App.NumerateTargetParameter = value;
                // A null value stores a null DTO, which clears the saved choice in the
                // configuration.
                MainContext.Configuration.NumberingSettings.NumerateTargetParameter = value?.GetDto();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Параметры, которые могут быть добавлены к номеру
        /// </summary>
        public HashSet<string> ParametersToAddToNumber { get; }

        /// <summary>
        /// Нумерация по кривой
        /// </summary>
        public bool NumerateByCurve
        {
            get => _numerateByCurve;
            set
            {
                // Raises PropertyChanged only on a real change.
                if (_numerateByCurve == value) return;
                _numerateByCurve = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Нумерация в модели
        /// </summary>
        public ICommand NumerateInModelCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
            {
                // The checks run before anything is picked or written. If they fail, nothing is
                // picked and the model is not changed.
                if (!await CheckMatrixAndParameters()) return;

                // True numbers flats collected from the whole model; the view command passes false
                // to use only the active view.
                Numerate(true);
            }));

        /// <summary>
        /// Нумерация на виде
        /// </summary>
        public ICommand NumerateOnViewCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
            {
                if (!await CheckMatrixAndParameters()) return;
                Numerate(false);
            }));

        /// <summary>
        /// Инициализация
        /// </summary>
        public void Initialization()
        {
            // Cleared first so that repeated initialization does not add the same parameters
            // twice.
            AllowableParameters.Clear();

            // Without a configuration, the list stays empty and the current target parameter is
            // left as it is.
            if (MainContext.Configuration != null)
            {
                FillTargetParameters();
            }
        }

        private void FillTargetParameters()
        {
            RenbeRiaEvent.Run(() =>
            {
                // либо текущий, либо сохраненный
                var parameterToSet = NumerateTargetParameter;
                // If the current selection is null, the one saved in the configuration is used.
                // The current selection wins when both exist.
                var sourceSaved = MainContext.Configuration.NumberingSettings.NumerateTargetParameter;
                UsedParameter saved = sourceSaved == null ? null : new UsedParameter(sourceSaved);
                parameterToSet = parameterToSet ?? saved;

                // The flat number parameter is always offered, even when rooms do not carry it.
                var parameters =
                    new List<UsedParameter>
                    {
                        new UsedParameter(
                            DefinedParameters.GetParameter(ParameterKeyName.FlatNumber))
                    };

                // Кэшируем заранее, чтобы каждый раз при проверке параметра не лезть в хранилище
                var pgList = DefinedParameters.ParameterGuids;

                // Parameters are read from one sample room, because every room is assumed to
                // expose the same parameter set.
                var doc = ModPlus.UiApplication.ActiveUIDocument.Document;

                // Существующее помещение для получения всех параметров
                var existsRoom = new FilteredElementCollector(doc)
                    .WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_Rooms)
                    .OfType<Room>()
                    .FirstOrDefault();
                if (existsRoom != null)
                {
                    foreach (Parameter parameter in
                        new List<Parameter>(existsRoom.Parameters.OfType<Parameter>()))
                    {
                        // Only writable string parameters can hold a number. Shared parameters
                        // whose GUID is in DefinedParameters.ParameterGuids are skipped.
                        if (parameter.StorageType != StorageType.String)
                            continue;
                        if (parameter.IsReadOnly)
                            continue;
                        if (parameter.IsShared && pgList.Contains(parameter.GUID))
                            continue;

                        // Non-shared parameters get Guid.Empty, so they are told apart by name
                        // only.
                        parameters.Add(parameter.IsShared
                            ? new UsedParameter(parameter.Definition.Name, parameter.GUID)
                            : new UsedParameter(parameter.Definition.Name, Guid.Empty));
                    }
                }
                else
                {
                    // Если в модели нет помещений - создаем временное
                    using (var tr = new Transaction(doc, "Temporary room create"))
                    {
                        // A level at elevation 0 and a room at UV.Zero are created only to read a
                        // room's parameter set. The rollback below discards both, so the model is
                        // left unchanged.
                        tr.Start();

                        var level = Level.Create(doc, 0);
                        existsRoom = doc.Create.NewRoom(level, UV.Zero);

                        foreach (Parameter parameter in
                            new List<Parameter>(existsRoom.Parameters.OfType<Parameter>()))
                        {
                            if (parameter.StorageType != StorageType.String)
                                continue;
                            if (parameter.IsReadOnly)
                                continue;
                            if (parameter.IsShared && pgList.Contains(parameter.GUID))
                                continue;

                            parameters.Add(parameter.IsShared
                                ? new UsedParameter(parameter.Definition.Name, parameter.GUID)
                                : new UsedParameter(parameter.Definition.Name, Guid.Empty));
                        }

                        // Discards the temporary level and room.
                        tr.RollBack();
                    }
                }

                // Sorted ordinally by name, so the flat number entry is not necessarily first.
                foreach (var usedParameter in parameters.OrderBy(p => p.Name, new OrdinalStringComparer()))
                {
                    AllowableParameters.Add(usedParameter);
                }

                // Установка ранее выбранного параметра
                if (parameterToSet != null)
                {
                    // If the earlier choice is no longer offered, this sets null, and the
                    // fallbacks below run. Each assignment also updates the configuration through
                    // the setter.
                    NumerateTargetParameter = AllowableParameters.FirstOrDefault(p => p.Equals(parameterToSet));
                }

                // Если такого нет - ищем по guid параметра номера квартиры
                if (NumerateTargetParameter == null)
                {
                    // First fallback: the entry whose GUID matches the flat number parameter.
                    NumerateTargetParameter = AllowableParameters.FirstOrDefault(p =>
                        p.Guid == DefinedParameters.GetParameter(ParameterKeyName.FlatNumber).Guid);
                }

                // Если и такого нет - то первый
                if (NumerateTargetParameter == null)
                {
                    // Last fallback. The list always holds at least the flat number entry added
                    // above, so First() does not throw here.
                    NumerateTargetParameter = AllowableParameters.First();
                }
            });
        }

        /// <summary>
        /// Checks that the housing and section parameters named in the numbering settings exist on
        /// one model room. It runs only after IsAllowInitialCheck passes. Empty names are skipped,
        /// and a model without rooms passes.
        /// </summary>
        private async Task<bool> CheckMatrixAndParameters()
        {
            if (!await IsAllowInitialCheck()) return false;

            var anyRoom = ElementSelectorService.GetRooms(ViewOrModel.Model).FirstOrDefault();
            if (anyRoom != null)
            {
                var missed = new List<string>();
                var numberingSettings = MainContext.Configuration.NumberingSettings;
                if (!string.IsNullOrEmpty(numberingSettings.HousingParameterName))
                {
                    Parameter p = anyRoom.LookupParameter(numberingSettings.HousingParameterName);
                    if (p == null)
                        missed.Add(numberingSettings.HousingParameterName);
                }

                if (!string.IsNullOrEmpty(numberingSettings.SectionParameterName))
                {
                    Parameter p = anyRoom.LookupParameter(numberingSettings.SectionParameterName);
                    if (p == null)
                        missed.Add(numberingSettings.SectionParameterName);
                }

                // Every missing name is listed on its own line under the msg4 text, and numbering
                // does not start.
                if (missed.Any())
                {
                    MessageBox.Show(
                        Language.GetItem("msg4") + Environment.NewLine + string.Join(Environment.NewLine, missed),
                        MessageBoxIcon.Alert);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the room parameter filter only when filtering is switched on for numbering and
        /// the filter is non-empty. Null means rooms are not filtered.
        /// </summary>
        private ElementApplyFilter GetRoomFilter()
        {
            var s = MainContext.Configuration.Settings;
            if (!s.UseFilterInNumerate)
                return null;

            var filter = s.NumerateRoomParameterFilter;
            if (filter == null || filter.IsEmpty())
                return null;

            return filter;
        }

        /// <summary>
        /// Returns start points and directions keyed by "housing:section". It asks the user to pick
        /// one start per group when rooms are grouped, or a single room otherwise. The main window
        /// is hidden while picking and shown again whether picking succeeds or fails.
        /// </summary>
        private Dictionary<string, Tuple<XYZ, NumberingDirection>> PickStartRooms(bool inModel, ElementApplyFilter roomFilter)
        {
            try
            {
                var startRooms = new Dictionary<string, Tuple<XYZ, NumberingDirection>>();

                var groups = new HashSet<string>();
                NumberingSettings numberingSettings = MainContext.Configuration.NumberingSettings;
                foreach (Room room in
                    ElementSelectorService.GetRooms(inModel ? ViewOrModel.Model : ViewOrModel.View, true, roomFilter))
                {
                    // Values of groups that are switched off stay as empty strings.
                    var housing = string.Empty;
                    var section = string.Empty;
                    if (numberingSettings.HousingGroup.IsEnabled)
                    {
                        housing = room.GetParameterValueString(numberingSettings.HousingParameterName);
                    }

                    if (numberingSettings.SectionGroup.IsEnabled)
                    {
                        section = room.GetParameterValueString(numberingSettings.SectionParameterName);
                    }

                    // Rooms with neither a housing nor a section value form no group.
                    if (string.IsNullOrEmpty(housing) && string.IsNullOrEmpty(section))
                        continue;

                    // For housing "A" and section "2" the entry is "A~SPLIT~2". The set keeps each
                    // pair once.
                    groups.Add(housing + "~SPLIT~" + section);
                }

                // Hidden so the user can work with the Revit views behind the window.
                MainContext.MainWindow.Hide();
                if (groups.Any())
                {
                    var win = new StartNumerateRoomPickerWindow();
                    var ctx = new StartNumerateRoomPickerContext(
                        win,
                        numberingSettings.HousingParameterName,
                        numberingSettings.SectionParameterName,
                        groups.ToList(),
                        numberingSettings.NumberingDirection);
                    win.DataContext = ctx;
                    // Closing the dialog without confirming throws OperationCanceledException.
                    // Numerate swallows it, so nothing is numbered.
                    if (win.ShowDialog().GetValueOrDefault())
                    {
                        foreach (PickedRoomPoint pt in ctx.PickedRoomPoints)
                        {
                            // Add throws if two picked points share the same housing and section.
                            // Numerate shows that error in the exception box.
                            startRooms.Add(
                                pt.Housing + ":" + pt.Section,
                                new Tuple<XYZ, NumberingDirection>(pt.LocationPoint, pt.NumberingDirection));
                        }
                    }
                    else
                    {
                        throw new OperationCanceledException();
                    }
                }
                else
                {
                    // Без групп - берем одно выбранное помещение
                    Reference rf =
                        RevitInterop.UiDocument.Selection.PickObject(ObjectType.Element,
                            new NumeratePickRoomSelectionFilter(null, null, null, null));
                    // Key ":" stands for empty housing and section, so every ungrouped flat uses
                    // this start point with the direction from the settings.
                    Element roomByRf = RevitInterop.Document.GetElement(rf);
                    startRooms.Add(
                        ":",
                        new Tuple<XYZ, NumberingDirection>(
                            (roomByRf.Location as LocationPoint).Point,
                            numberingSettings.NumberingDirection));
                }

                // Shows the window again after a successful pick. The catch does the same and then
                // rethrows, cancellations included.
                ModPlus.ShowModeless(MainContext.MainWindow);

                return startRooms;
            }
            catch
            {
                ModPlus.ShowModeless(MainContext.MainWindow);
                throw;
            }
        }

        /// <summary>
        /// Returns the geometry of a picked detail or model curve. Any other element gives null,
        /// and Numerate then stops without changes. The finally block shows the main window again
        /// on every path.
        /// </summary>
        private Curve PickCurve()
        {
            try
            {
                MainContext.MainWindow.Hide();
                var uidoc = RevitInterop.UiDocument;
                var doc = uidoc.Document;
                // h169 is the prompt shown while the user picks.
                var rf = uidoc.Selection.PickObject(
                    ObjectType.Element,
                    new CurveSelectionFilter(),
                    Language.GetItem("h169"));
                var element = doc.GetElement(rf);

                if (element is DetailCurve dc)
                {
                    return dc.GeometryCurve;
                }

                if (element is ModelCurve mc)
                {
                    return mc.GeometryCurve;
                }

                return null;
            }
            finally
            {
                ModPlus.ShowModeless(MainContext.MainWindow);
            }
        }

        /// <summary>
        /// Runs through RevitInterop.RevitEvent so that picking and the transaction happen inside
        /// Revit's event. Cancellations from .NET or from Revit are swallowed, and other errors are
        /// shown in the exception box.
        /// </summary>
        private void Numerate(bool inModel) =>
            RevitInterop.RevitEvent.Run(() =>
            {
                try
                {
                    // Built from the numbering settings as they are at the time of the run.
                    var ns = new NumerateService(MainContext.Configuration.NumberingSettings);

                    ElementApplyFilter roomFilter = GetRoomFilter();

                    if (NumerateByCurve)
                    {
                        // The curve is picked before the transaction starts. Null ends the run
                        // without opening a transaction.
                        var curve = PickCurve();
                        if (curve == null) return;

                        using (var tr = new Transaction(
                            RevitInterop.Document,
                            Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("h88")))
                        {
                            tr.Start();
                            // Flats is cleared inside the transaction. If numbering throws, the
                            // transaction is disposed without commit, which rolls back model
                            // changes, but Flats keeps whatever it held at that point.
                            Flats.Clear();
                            var flats = CollectFlats(null, inModel ? ViewOrModel.Model : ViewOrModel.View, false, roomFilter, false, true).ToList();
                            ns.Numerate(flats, curve);
                            var c = new OrdinalStringComparer();

                            // The ordinal comparer orders the list by housing, then section, then
                            // the new number.
                            foreach (var flat in
                                flats
                                    .OrderBy(f => f.Housing, c)
                                    .ThenBy(f => f.Section, c)
                                    .ThenBy(f => f.Number, c))
                            {
                                Flats.Add(flat);
                            }

                            // The end message is visible only while the flats list is hidden.
                            IsVisibleFlatsEndMessage = !IsVisibleFlatsList;
                            tr.Commit();
                        }

                        // Runs only after a successful commit, and tells the main context that
                        // this part changed the flats.
                        MarkActual();
                        MainContext.RegisterFlatsChange(false, this);
                    }
                    else
                    {
                        // Start rooms are picked only when numbering starts from a point.
                        // Otherwise an empty map is passed, and NumerateService applies the start
                        // rule from its settings.
                        var startRooms = MainContext.Configuration.NumberingSettings.NumberingStart ==
                                         NumberingStart.Point
                            ? PickStartRooms(inModel, roomFilter)
                            : new Dictionary<string, Tuple<XYZ, NumberingDirection>>();

                        using (var tr = new Transaction(
                            RevitInterop.Document,
                            Language.GetPluginLocalName(ModPlusConnector.Instance) + ": " + Language.GetItem("h88")))
                        {
                            tr.Start();

                            Flats.Clear();

                            var flats = CollectFlats(null, inModel ? ViewOrModel.Model : ViewOrModel.View, false, roomFilter, false, true).ToList();
                            // Writes numbers into the collected flats, using startRooms keyed by
                            // "housing:section".
                            ns.Numerate(flats, startRooms);

                            var c = new OrdinalStringComparer();
                            foreach (var flat in
                                flats.OrderBy(f => f.Housing, c)
                                    .ThenBy(f => f.Section, c)
                                    .ThenBy(f => f.Number, c))
                            {
                                Flats.Add(flat);
                            }

                            IsVisibleFlatsEndMessage = !IsVisibleFlatsList;

                            tr.Commit();
                        }

                        MarkActual();
                        MainContext.RegisterFlatsChange(false, this);
                    }
                }
                catch (OperationCanceledException)
                {
                    // ignore
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // ignore
                }
                catch (Exception ex)
                {
                    // Any other failure, including one raised inside an open transaction, ends up
                    // here after that transaction has been disposed.
                    ExceptionBox.ShowInExceptionBox(ex);
                }
            });
    }
}
