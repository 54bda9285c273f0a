/*
 * Wraps a Revit level with values copied at construction, and matches it against text entered for
 * a flat's floor. Equality and hashing use only the element Id. Two wrappers of the same level are
 * therefore equal in sets and dictionaries, even if they were built at different times.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace dorsaNix.Models
{
    /// <summary>
    /// Класс-обертка для уровня - сравнение уровней выполняется по Id
    /// </summary>
    public class LevelWrapper : IEquatable<LevelWrapper>
    {
        public LevelWrapper(Level level)
        {
            Level = level;
            Id = level.Id;
            Name = level.Name;
            Elevation = level.Elevation;
            // Rounded to whole millimetres; this is the value IsMatch compares against.
            ElevationInMm = Math.Round(level.Elevation.FtToMm(), 0);
        }

        public Level Level { get; }

        public ElementId Id { get; }

        public string Name { get; }

        public double Elevation { get; }

        public double ElevationInMm { get; }

        /// <summary>
        /// Сравнение с передаваемым текстом 
        /// </summary>
        /// <param name="floorDescription"></param>
        /// <returns></returns>
        public bool IsMatch(string floorDescription)
        {
            // A name match is tried first, ignoring case under the current culture.
            if (Name.Equals(floorDescription, StringComparison.CurrentCultureIgnoreCase))
                return true;

            // Сравниваем числа - отметка в мм
            if (ModPlusAPI.IO.String.TryToDouble(floorDescription, out var textLevelElevation))
            {
                // Because ElevationInMm is a whole number, the 0.1 tolerance effectively needs an
                // exact whole-number text. With 3000 stored, "3000" matches but "3000.5" does not.
                if (Math.Abs(ElevationInMm - textLevelElevation) < 0.1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Сравнение с несколькими значениями (на случай, если будет введено несколько значений уровней для квартиры)
        /// </summary>
        /// <param name="floorDescriptions"></param>
        /// <returns></returns>
        public bool IsMatch(IEnumerable<string> floorDescriptions)
        {
            // Returns on the first description that matches; an empty sequence gives false.
            foreach (var floorDescription in floorDescriptions)
            {
                if (IsMatch(floorDescription))
                    return true;
            }

            return false;
        }

        public bool Equals(LevelWrapper other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a derived wrapper never equals a base one.
            if (obj.GetType() != GetType())
                return false;
            return Equals((LevelWrapper)obj);
        }

        public override int GetHashCode()
        {
            return Id != null ? Id.GetHashCode() : 0;
        }
    }
}
