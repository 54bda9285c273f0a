/*
 * Identifies a parameter by its name and GUID together, with value equality on both, and converts
 * to and from UsedParameterDto for storage. Instances cannot change after construction because
 * both properties are get-only.
 */
using System;

namespace dorsaNix.Models
{
    /// <summary>
    /// Parameter used by room matrix or other
    /// <para/>Additional properties are required for uniqueness 
    /// <para/>(e.g. if different functional purpose used the same parameter name)
    /// </summary>
    public class UsedParameter : IEquatable<UsedParameter>
    {
        public UsedParameter(ParameterInfo parameterInfo)
        {
            Name = parameterInfo.Name;
            Guid = parameterInfo.Guid;
        }

        public UsedParameter(string name, Guid guid)
        {
            Name = name;
            Guid = guid;
        }

        public UsedParameter(UsedParameterDto dto)
        {
            Name = dto.Name;
            Guid = dto.Guid;
        }

        public string Name { get; }

        public Guid Guid { get; }

        /// <summary>
        /// Guid.Empty is shown as an empty string; any other GUID uses its default string form.
        /// </summary>
        public string DisplayGuid => Guid == Guid.Empty
            ? string.Empty
            : Guid.ToString();

        /// <summary>
        /// Empty only when both parts are missing. A name with Guid.Empty, or a GUID with no name,
        /// is not empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Name) && Guid == Guid.Empty;

        public UsedParameterDto GetDto() => new UsedParameterDto
        {
            Name = Name,
            Guid = Guid
        };

        public bool Equals(UsedParameter other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Names are compared with string ==, which is ordinal and case-sensitive. The same
            // name with different GUIDs gives two distinct parameters.
            return Name == other.Name && Guid.Equals(other.Guid);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact runtime type, so a derived-type instance never equals a base
            // instance through this overload.
            if (obj.GetType() != GetType())
                return false;
            return Equals((UsedParameter)obj);
        }

        public override int GetHashCode()
        {
            // Multiplies the name hash (0 for a null name) by 397 and XORs it with the GUID hash.
            // Both fields take part, which keeps it consistent with Equals.
            return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ Guid.GetHashCode();
        }
    }
}
