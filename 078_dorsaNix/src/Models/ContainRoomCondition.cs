/*
 * Parses and evaluates room conditions written as text: a room name, optionally followed by
 * parentheses holding an area comparison and a mezzanine token. A condition string holds several
 * such conditions separated by semicolons. Each one is parsed once into name, operator, area and
 * mezzanine flag, with a validity flag cleared on any malformed part. Match tests one room. The
 * static helpers apply a whole string to a flat, either requiring each condition to find its own
 * room or forbidding any room from matching. ConditionTable uses the same validity check to flag
 * bad cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using dorsaNix.Enums;
using dorsaNix.Utils;
using ModPlusAPI;
using static ModPlusAPI.IO.String;

namespace dorsaNix.Models
{
    /// <summary>
    /// One parsed condition. "Kitchen(&gt;=10, m)" gives name Kitchen, operator &gt;=, area 10 and
    /// mezzanine true; "Kitchen" alone checks only the name.
    /// </summary>
    public class ContainRoomCondition
    {
        /// <summary>
        /// Splits a condition into a lazily matched name and the text inside a trailing pair of
        /// parentheses. A parenthesis preceded by a backslash does not count, so escaped ones stay
        /// in the name.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"^(.*?)(?<!\\)\((.*?)(?<!\\)\)$");
        /// <summary>
        /// Mezzanine tokens: a single-character token means the room must be a mezzanine, a
        /// two-character token means it must not be.
        /// </summary>
        private static readonly Regex RegexMezzanine = new Regex(@"^(m|M|nm|NM|а|А|на|НА|z|Z|kz|KZ|e|E|ne|NE)$");
        private readonly string _name;
        private readonly string _equalityType;
        private readonly double? _checkArea;
        private readonly bool? _mezzanine;
        /// <summary>
        /// Starts true; the constructor can only clear it.
        /// </summary>
        private readonly bool _isValid = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainRoomCondition"/> class.
        /// </summary>
        /// <param name="condition">Условие в виде строки</param>
        public ContainRoomCondition(string condition)
        {
            var m = Regex.Match(condition);
            if (m != null && m.Success)
            {
                // Escaped parentheses are unescaped only here. A string without the trailing group
                // keeps its backslashes in the name.
                _name = (m.Groups[1].Value).Trim().Replace("\\(", "(").Replace("\\)", ")");
                var postfix = m.Groups[2].Value;
                var conditions = postfix.Split(',').Select(s => s.Trim()).ToList();
                // At most two parts are allowed, for example one area comparison and one mezzanine
                // token.
                if (conditions.Count > 2)
                    _isValid = false;
                else
                {
                    foreach (var value in conditions)
                    {
                        if (RegexMezzanine.IsMatch(value))
                        {
                            // A second mezzanine token overwrites the first.
                            _mezzanine = value.Length == 1;
                        }
                        else if (_checkArea.HasValue)
                            _isValid = false;
                        else
                        {
                            // ReSharper disable once TooWideLocalVariableScope
                            string targetCheckValue = string.Empty;

                            // Two-character operators are tested before their one-character
                            // prefixes, otherwise ">=10" would be read as ">" followed by "=10". A
                            // part that brings a second area comparison has already been rejected
                            // before this point.
                            if (value.StartsWith("!="))
                            {
                                _equalityType = "!=";
                                targetCheckValue = value.Substring(2);
                            }
                            else if (value.StartsWith(">="))
                            {
                                _equalityType = ">=";
                                targetCheckValue = value.Substring(2);
                            }
                            else if (value.StartsWith("<="))
                            {
                                _equalityType = "<=";
                                targetCheckValue = value.Substring(2);
                            }
                            else if (value.StartsWith("="))
                            {
                                _equalityType = "=";
                                targetCheckValue = value.Substring(1);
                            }
                            else if (value.StartsWith(">"))
                            {
                                _equalityType = ">";
                                targetCheckValue = value.Substring(1);
                            }
                            else if (value.StartsWith("<"))
                            {
                                _equalityType = "<";
                                targetCheckValue = value.Substring(1);
                            }

                            // Both an operator and a parsed number are required. "5" alone, or the
                            // empty text inside "Kitchen()", has no operator and makes the
                            // condition invalid.
                            if (targetCheckValue.TryGetNumericValue(out var d) && !string.IsNullOrEmpty(_equalityType))
                            {
                                _checkArea = d;
                            }
                            else
                                _isValid = false;
                        }
                    }
                }
            }
            else
                _name = condition;
        }

        /// <summary>
        /// The name must match ignoring case. With no area part the area check passes, and with no
        /// mezzanine token so does the mezzanine check.
        /// </summary>
        public bool Match(RoomWrapper room)
        {
            if (!room.Name.Equals(_name, StringComparison.InvariantCultureIgnoreCase))
                return false;
            var match = true;
            var matchMezzanine = true;
            if (_checkArea.HasValue)
            {
                match = false;
                // The room's RoundedArea parameter is converted to square metres before comparing.
                var roomArea = UnitUtils.ToM2(room.GetParameterDoubleValue(ParameterKeyName.RoundedArea));
                if (_equalityType == "=")
                {
                    // Equality uses a 0.01 tolerance: with a check value of 10, areas 9.995 and
                    // 10.005 both count as equal.
                    if (Math.Abs(roomArea - _checkArea.Value) < 0.01)
                        match = true;
                }
                else if (_equalityType == "!=")
                {
                    // A difference of exactly 0.01 satisfies neither = nor !=.
                    if (Math.Abs(roomArea - _checkArea.Value) > 0.01)
                        match = true;
                }
                else if (_equalityType == ">")
                {
                    if (roomArea > _checkArea && _checkArea.HasValue)
                        match = true;
                }
                else if (_equalityType == ">=")
                {
                    // >= accepts any area above the value or within 0.01 of it, so 9.995 passes
                    // for >=10, while > needs 10 to be strictly exceeded.
                    if ((roomArea > _checkArea && _checkArea.HasValue) || Math.Abs(roomArea - _checkArea.Value) < 0.01)
                        match = true;
                }
                else if (_equalityType == "<")
                {
                    if (roomArea < _checkArea && _checkArea.HasValue)
                        match = true;
                }
                else if (_equalityType == "<=")
                {
                    if ((roomArea < _checkArea && _checkArea.HasValue) || Math.Abs(roomArea - _checkArea.Value) < 0.01)
                        match = true;
                }
            }

            if (_mezzanine.HasValue)
            {
                // True when the token's flag equals the room's IsMezzanine.
                matchMezzanine = (_mezzanine.Value && room.IsMezzanine) ||
                                 (!_mezzanine.Value && !room.IsMezzanine);
            }

            return match && matchMezzanine;
        }

        /// <summary> Соответствует ли квартира условиям наличия помещений </summary>
        public static bool MatchContainRoomConditions(Flat flat, string conditionsString)
        {
            // An invalid string fails the whole flat. An empty one yields no conditions, so the
            // loop is skipped and the flat passes.
            if (!IsValidConditionString(conditionsString)) 
                return false;

            var conditions = ToContainRoomConditions(conditionsString);
            // A working copy of the rooms lets each condition use up the first room it matches, so
            // "Bedroom; Bedroom" needs two bedrooms. Matching follows room order and earlier
            // choices are not revisited.
            var rooms = flat.Rooms.ToList();
            foreach (var condition in conditions)
            {
                var matchCondition = false;
                foreach (var room in rooms)
                {
                    if (condition.Match(room))
                    {
                        // The room is removed from the list being enumerated and break follows at
                        // once, so the enumerator is not advanced again.
                        rooms.Remove(room);
                        matchCondition = true;
                        break;
                    }
                }

                if (!matchCondition)
                    return false;
            }

            return true;
        }

        /// <summary> Соответствует ли квартира условиям отсутствия помещений </summary>
        public static bool MatchNotContainRoomConditions(Flat flat, string conditionsString)
        {
            // An invalid string returns false, the same result as when a forbidden room is
            // present.
            if (!IsValidConditionString(conditionsString)) 
                return false;

            var conditions = ToContainRoomConditions(conditionsString);
            foreach (var condition in conditions)
            {
                foreach (var room in flat.Rooms)
                {
                    // Any room matching any condition fails the flat; rooms are not used up here.
                    if (condition.Match(room))
                        return false;
                }
            }

            return true;
        }

        /// <summary> Является ли строка условий корректной </summary>
        public static bool IsValidConditionString(string conditionsString)
        {
            // Null or empty means there are no conditions, and the string counts as valid.
            if (string.IsNullOrEmpty(conditionsString)) 
                return true;
            return ToContainRoomConditions(conditionsString).All(c => c._isValid);
        }

        private static List<ContainRoomCondition> ToContainRoomConditions(string value)
        {
            // Empty segments from stray or trailing semicolons are dropped, so "A;;B;" yields two
            // conditions.
            return (value ?? string.Empty).Split(';').Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s))
                .Select(s => new ContainRoomCondition(s)).ToList();
        }
    }
}
