/*
 * Holds one key schedule row as a name and an element id that are copied out of a Revit element.
 * Clone duplicates both values, and ToString shows the name.
 */
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using ICloneable = ModPlusAPI.Abstractions.ICloneable<Reinforcement.Common.Models.KeySchedule.RebarKeyValue>;

namespace Reinforcement.Common.Models.KeySchedule
{
    public class RebarKeyValue : ICloneable
    {
        /// <summary>
        /// Used only by Clone, which fills in Name and Id directly without going back to an
        /// element.
        /// </summary>
        private RebarKeyValue()
        {
        }

        public RebarKeyValue(Element element)
        {
            // A null element gives an empty Name and InvalidElementId, and RebarKeySchedule uses
            // this as its leading entry.
            Name = element?.Name ?? string.Empty;
            Id = element?.Id ?? ElementId.InvalidElementId;
        }

        public string Name { get; private set; }

        public ElementId Id { get; private set; }

        public RebarKeyValue Clone()
        {
            return new RebarKeyValue
            {
                Name = Name,
                Id = Id
            };
        }

        public override string ToString() => Name;
    }
}
