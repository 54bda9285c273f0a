/*
 * Mutable name and GUID pair used to store a UsedParameter. Clone returns a new object holding the
 * same two values.
 */
using System;
using ModPlusAPI.Abstractions;

namespace dorsaNix.Models
{
    public class UsedParameterDto : ICloneable<UsedParameterDto>
    {
        public string Name { get; set; }

        public Guid Guid { get; set; }

        /// <inheritdoc />
        public UsedParameterDto Clone()
        {
            return new UsedParameterDto
            {
                Name = Name,
                Guid = Guid
            };
        }
    }
}
