namespace dorsaNix.Models
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using ModPlusAPI;
    using ModPlusAPI.Exceptions;
    using ModPlusAPI.Mvvm;
    using Enums;
    using Utils;
    using Constants = dorsaNix.Utils.Constants;
    using UnitUtils = dorsaNix.Utils.UnitUtils;

    /// <summary>
    /// Упроченная обертка для помещения
    /// </summary>
    public class RoomWrapperLight : ObservableObject
    {
        private readonly Document _doc;
        private bool _isVisible;
        private double _volume;
        private IList<IList<BoundarySegment>> _boundarySegments;
        private bool _isSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomWrapperLight"/> class.
        /// </summary>
        /// <param name="sourceRoom"></param>
        public RoomWrapperLight(Room sourceRoom)
        {
            _isVisible = true;
            _doc = sourceRoom.Document;
            Id = sourceRoom.Id;
            // Level stays null when the room's level id does not resolve to a Level element.
            if (sourceRoom.Document.GetElement(sourceRoom.LevelId) is Level level)
                Level = new LevelWrapper(level);

            // If the phase parameter is missing, PhaseId falls back to InvalidElementId instead of
            // null, so callers can compare it without a null check.
            PhaseId = sourceRoom.get_Parameter(BuiltInParameter.ROOM_PHASE)?.AsElementId() ?? ElementId.InvalidElementId;
            ProblemMessages = new List<ProblemMessage>();
            // Initialize runs last because it reads SourceRoom, which needs _doc and Id already
            // set.
            Initialize();
        }

        /// <summary>
        /// Исходное помещение
        /// </summary>
        public Room SourceRoom => (Room)_doc.GetElement(Id);

        /// <summary>
        /// ElementId
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// ОГрупка помещений - квартира
        /// </summary>
        public Flat Flat { get; set; }

        /// <summary>
        /// Функциональное назначение помещения
        /// </summary>
        public string FunctionalPurpose { get; private set; }

        /// <summary>
        /// Source name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Name without digits
        /// </summary>
        public string ClearName { get; private set; }

        /// <summary>
        /// Room number
        /// </summary>
        public string Number { get; private set; }

        /// <summary>
        /// Source area in internal units
        /// </summary>
        public double OriginArea { get; private set; }

        /// <summary>
        /// Source area in square meters
        /// </summary>
        public double OriginAreaM2 => UnitUtils.ToM2(OriginArea);

        /// <summary>
        /// Округленная площадь, заданная параметром
        /// </summary>
        public double RoundedArea => UnitUtils.ToM2(GetParameterDoubleValue(ParameterKeyName.RoundedArea));

        /// <summary>
        /// Точка
        /// </summary>
        public LocationPoint Location { get; private set;  }

        /// <summary>
        /// Этаж
        /// </summary>
        public LevelWrapper Level { get; }

        /// <summary>
        /// Стадия
        /// </summary>
        public ElementId PhaseId { get; }

        /// <summary>
        /// Признак того, что помещение размещено
        /// </summary>
        public bool IsPlaced => Location != null;

        /// <summary>
        /// Признак того, что помещение не нужно - площадь и объем равны 0
        /// </summary>
        public bool IsRedundant => IsPlaced && OriginArea == 0 && _volume == 0;

        /// <summary>
        /// Признак того, что помещение не обернуто (оривпри розмыкании граней)
        /// </summary>
        public bool NotEnclosed => IsPlaced && (_boundarySegments == null || _boundarySegments.Count == 0);
        
        /// <summary>
        /// Признак того, что помещение выделено в таблице
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The guard skips notification when the value is unchanged, so bound views do not
                // refresh needlessly.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Признак того, что помещение доступно в списке
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Same guard as IsSelected: PropertyChanged is raised only on an actual change.
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Сообщения о проблемах
        /// </summary>
        public List<ProblemMessage> ProblemMessages { get; }

        /// <summary>
        /// Сообщения о проблемах строкой
        /// </summary>
        public string ProblemMessagesString => string.Join(Environment.NewLine, ProblemMessages);

        /// <summary>
        /// Инициализация свойств класса
        /// </summary>
        protected void Initialize()
        {
            // The room is looked up by Id from the document each time SourceRoom is read, so the
            // wrapper holds an Id and not a Room reference. Every accessor below repeats that
            // lookup.
            Room room = SourceRoom;
            FunctionalPurpose = GetParameterValueString(ParameterKeyName.FunctionalPurpose);
            // An unplaced room has no LocationPoint, so Location stays null, and IsPlaced,
            // IsRedundant and NotEnclosed all report false for it.
            Location = room.Location as LocationPoint;
            Number = room.get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString();
            Name = RoomExtensions.GetName(room);
            ClearName = GetClearName(Name);
            // Area is not rounded here, so IsRedundant treats any nonzero residue in the area as a
            // real area.
            OriginArea = room.get_Parameter(BuiltInParameter.ROOM_AREA).AsDouble();
            // Volume is rounded to 6 decimals so that tiny floating residue counts as zero in
            // IsRedundant, which compares it to 0 exactly.
            _volume = Math.Round(room.get_Parameter(BuiltInParameter.ROOM_VOLUME).AsDouble(), 6);
            // Boundary segments are stored once at construction; NotEnclosed reads this snapshot
            // and does not see later model edits until Initialize runs again.
            _boundarySegments = room.GetBoundarySegments(Constants.RoomBoundaryOptions);
        }
        
        /// <summary>
        /// Get parameter value string by "key name"
        /// </summary>
        /// <param name="keyName"><see cref="ParameterKeyName"/></param>
        public string GetParameterValueString(ParameterKeyName keyName)
        {
            return SourceRoom.GetParameterValueString(keyName);
        }

        /// <summary>
        /// Get parameter value string by <see cref="UsedParameter"/> 
        /// </summary>
        /// <param name="usedParameter"><see cref="UsedParameter"/></param>
        public string GetParameterValueString(UsedParameter usedParameter)
        {
            return SourceRoom.GetParameterValueString(usedParameter);
        }

        /// <summary>
        /// Get parameter value string by <see cref="BuiltInParameter"/> 
        /// </summary>
        /// <param name="builtInParameter"><see cref="BuiltInParameter"/></param>
        /// <returns></returns>
        public string GetParameterValueString(BuiltInParameter builtInParameter)
        {
            return SourceRoom.GetParameterValueString(builtInParameter);
        }

        /// <summary>
        /// Get parameter value string by parameter name or GUID 
        /// </summary>
        /// <param name="parameterName">Parameter name or GUID</param>
        /// <returns></returns>
        public string GetParameterValueString(string parameterName)
        {
            return SourceRoom.GetParameterValueString(parameterName);
        }

        /// <summary>
        /// Get parameter double value by "key name"
        /// </summary>
        /// <param name="keyName"><see cref="ParameterKeyName"/></param>
        public double GetParameterDoubleValue(ParameterKeyName keyName)
        {
            return SourceRoom.GetParameterDoubleValue(keyName);
        }

        /// <summary>
        /// Get parameter double value by name or GUID
        /// </summary>
        /// <param name="identifier">Parameter name or GUID</param>
        public double GetParameterDoubleValue(string identifier)
        {
            return SourceRoom.GetParameterDoubleValue(identifier);
        }
        
        /// <summary>
        /// Get parameter boolean value by "key name"
        /// </summary>
        /// <param name="keyName"><see cref="ParameterKeyName"/></param>
        public bool GetParameterBooleanValue(ParameterKeyName keyName)
        {
            return SourceRoom.GetParameterBooleanValue(keyName);
        }

        /// <summary>
        /// Get parameter by name or GUID
        /// </summary>
        /// <param name="identifier">Parameter name or GUID</param>
        public Parameter GetParameter(string identifier)
        {
            return SourceRoom.GetParameter(identifier);
        }

        /// <summary>
        /// Задать значение параметру
        /// </summary>
        /// <param name="usedParameter">Параметр, для которого необходимо задать значение</param>
        /// <param name="value">Значение</param>
        public void SetParameterValue(UsedParameter usedParameter, string value)
        {
            // When a Guid is present it takes priority, and the name is used only when the Guid is
            // empty.
            var p = usedParameter.Guid != Guid.Empty
                ? SourceRoom.get_Parameter(usedParameter.Guid)
                : SourceRoom.LookupParameter(usedParameter.Name);
            if (p == null)
            {
                // Missing parameters and rejected writes both surface as a UserException carrying
                // a localized message with the parameter and room Id. The overloads below follow
                // the same pattern.
                throw new UserException(string.Format(Language.GetItem("msg41"), usedParameter.Name, Id));
            }

            try
            {
                // Only Revit's InvalidOperationException is translated. Any other exception from
                // Set propagates unchanged.
                p.Set(value);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                throw new UserException(string.Format(Language.GetItem("msg40"), p.Definition.Name, Id));
            }
        }

        /// <summary>
        /// Задать значение параметру
        /// </summary>
        /// <param name="keyName">Параметр, для которого необходимо задать значение</param>
        /// <param name="value">Значение</param>
        public void SetParameterValue(ParameterKeyName keyName, string value)
        {
            var p = SourceRoom.GetParameterByKeyName(keyName);
            if (p == null)
            {
                throw new UserException(string.Format(Language.GetItem("msg41"), keyName, Id));
            }

            try
            {
                p.Set(value);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                throw new UserException(string.Format(Language.GetItem("msg40"), p.Definition.Name, Id));
            }
        }

        /// <summary>
        /// Set parameter value by <see cref="BuiltInParameter"/>
        /// </summary>
        /// <param name="builtInParameter">Параметр, для которого необходимо задать значение</param>
        /// <param name="value">Значение</param>
        public void SetParameterValue(BuiltInParameter builtInParameter, string value)
        {
            var p = SourceRoom.get_Parameter(builtInParameter);
            if (p == null)
            {
                throw new UserException(string.Format(Language.GetItem("msg41"), builtInParameter, Id));
            }

            try
            {
                p.Set(value);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                throw new UserException(string.Format(Language.GetItem("msg40"), p.Definition.Name, Id));
            }
        }

        /// <summary>
        /// Set parameter value by name or GUID
        /// </summary>
        /// <param name="identifier">Parameter name or GUID</param>
        /// <param name="value">Parameter value</param>
        public void SetParameterValue(string identifier, string value)
        {
            var p = SourceRoom.GetParameter(identifier);
            if (p == null)
            {
                throw new UserException(string.Format(Language.GetItem("msg41"), identifier, Id));
            }

            try
            {
                p.Set(value);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                throw new UserException(string.Format(Language.GetItem("msg40"), p.Definition.Name, Id));
            }
        }

        /// <summary>
        /// Очистка "Секционного" значения
        /// </summary>
        /// <param name="identifier">Имя или идентификатор параметра</param>
        public void ClearByLevelParameter(string identifier)
        {
            var p = SourceRoom.GetParameter(identifier);
            // Unlike the setters, a missing parameter is silently ignored here instead of raising
            // UserException.
            if (p == null)
            {
                return;
            }

            try
            {
                // Each storage type gets its own empty value: 0.0, 0 or an empty string. ElementId
                // and other storage types are left as they are.
                if (p.StorageType == StorageType.Double)
                    p.Set(0.0);
                else if (p.StorageType == StorageType.Integer)
                    p.Set(0);
                else if (p.StorageType == StorageType.String)
                    p.Set(string.Empty);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set "By Level" parameter value by name ir GUID
        /// </summary>
        /// <param name="identifier">Имя или идентификатор параметра</param>
        /// <param name="value">Значение</param>
        /// <exception cref="UserException"></exception>
        public void SetByLevelParameterValue(string identifier, double value)
        {
            var p = SourceRoom.GetParameter(identifier);
            if (p == null)
            {
                throw new UserException(string.Format(Language.GetItem("msg65"), identifier));
            }

            try
            {
                if (p.StorageType == StorageType.Double)
                {
                    // Values given for area parameters are converted to internal square-foot units
                    // before storing. Other double parameters are stored as given.
                    p.Set(p.Definition.GetDataType() == SpecTypeId.Area 
                        ? UnitUtils.ToFt2(value) : value);
                }
                else if (p.StorageType == StorageType.Integer)
                {
                    // The cast truncates toward zero, so 3.9 is stored as 3 and -3.9 as -3.
                    p.Set((int)value);
                }
                else if (p.StorageType == StorageType.String)
                {
                    // The text uses the current culture, so the decimal separator depends on the
                    // user's locale, e.g. "2,5" or "2.5".
                    p.Set(value.ToString(CultureInfo.CurrentCulture));
                }
                else
                {
                    // This UserException is raised inside the try but is not caught by it, because
                    // only Revit's InvalidOperationException is caught below. It reaches the
                    // caller unchanged.
                    throw new UserException(string.Format(Language.GetItem("msg66"), identifier));
                }
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                throw new UserException(string.Format(Language.GetItem("msg67"), identifier));
            }
        }

        /// <summary>
        /// Задать значение параметру
        /// </summary>
        /// <param name="keyName">Параметр, для которого необходимо задать значение</param>
        /// <param name="value">Значение</param>
        public void SetParameterValue(ParameterKeyName keyName, double value)
        {
            var p = SourceRoom.GetParameterByKeyName(keyName);
            if (p == null)
            {
                throw new UserException(string.Format(Language.GetItem("msg41"), keyName, Id));
            }

            try
            {
                p.Set(value);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                throw new UserException(string.Format(Language.GetItem("msg40"), p.Definition.Name, Id));
            }
        }

        /// <summary>
        /// Задать значение параметру
        /// </summary>
        /// <param name="keyName">Параметр, для которого необходимо задать значение</param>
        /// <param name="value">Значение</param>
        public void SetParameterValue(ParameterKeyName keyName, bool value)
        {
            var p = SourceRoom.GetParameterByKeyName(keyName);
            if (p == null)
            {
                throw new UserException(string.Format(Language.GetItem("msg41"), keyName, Id));
            }

            try
            {
                // A bool is written as the integer 1 or 0, so the target parameter is expected to
                // use integer storage.
                p.Set(value ? 1 : 0);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                throw new UserException(string.Format(Language.GetItem("msg40"), p.Definition.Name, Id));
            }
        }

        /// <summary>
        /// Параметр по ключу имеет значение?
        /// </summary>
        /// <param name="keyName">Параметр, для которого необходимо задать значение</param>
        public bool ParameterHasValue(ParameterKeyName keyName)
        {
            // A missing parameter counts as having no value.
            return SourceRoom.GetParameterByKeyName(keyName)?.HasValue ?? false;
        }

        /// <summary>
        /// Проверяет наличие параметра в помещении
        /// </summary>
        /// <param name="keyName">Параметр для проверки</param>
        public bool HasParameter(ParameterKeyName keyName)
        {
            return SourceRoom.GetParameterByKeyName(keyName) != null;
        }

        /// <summary>
        /// Проверяет наличие параметра в помещении
        /// </summary>
        /// <param name="identifier">Параметр для проверки</param>
        public bool HasParameter(string identifier)
        {
            return SourceRoom.GetParameter(identifier) != null;
        }

        /// <summary>
        /// Относится ли помещение к функциональному назначению, соответствующему квартире
        /// </summary>
        public bool IsFlatFunctionalPurpose(Settings settings)
        {
            // FlatIdentityValue holds several values separated by ';', and matching ignores case
            // using the current culture. Example: "Квартира;Жилье" matches either value. Empty
            // entries from ";;" match only an empty FunctionalPurpose.
            return settings.FlatIdentityValue
                .Split(';')
                .Any(s => string.Equals(FunctionalPurpose, s, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Относится ли помещение к функциональному назначению, соответствующему помещениям различного назначения
        /// </summary>
        public bool IsAllowableFunctionalPurpose(Settings settings)
        {
            foreach (var allowableValue in settings.FunctionalPurposeAllowableValues)
            {
                // Matching ignores case under the current culture, so the result can differ
                // between locales.
                if (string.Equals(FunctionalPurpose, allowableValue.Value, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The element Id is used as the display text, so the text identifies the room but does
            // not describe it.
            return Id.ToString();
        }

        private string GetClearName(string name)
        {
            try
            {
                var result = new List<char>();
                var separatorRemoved = true;
                // Walks the name from the end and drops digits only until the first non-digit is
                // met, so only a trailing run of digits is removed. Example: "Room 12" gives "Room
                // " (the space is kept), and "2Room" stays "2Room".
                for (var i = name.Length - 1; i >= 0; i--)
                {
                    var c = name[i];
                    // Once any non-digit has been kept, the flag stays false, so digits inside or
                    // at the start of the name are kept.
                    if (char.IsDigit(c) && separatorRemoved)
                    {
                        continue;
                    }

                    result.Add(c);
                    separatorRemoved = false;
                }

                // Characters were collected from the end backwards, so they must be reversed to
                // restore the original order.
                result.Reverse();

                return string.Join(string.Empty, result);
            }
            catch 
            {
                throw;
            }
        }
    }
}
