/*
 * Decides whether two ParamItem values denote the same parameter, picking the fields to compare by
 * ParamType. GetHashCode hashes exactly those same fields, so items that compare equal also hash
 * equal, as sets and dictionaries require.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using norroLio.Enums;
using norroLio.Models.Generic;

namespace norroLio.Comparators
{
    /// <summary>
    /// Provides comparer of <see cref="ParamItem"/>
    /// </summary>
    public class ParameterComparer : IEqualityComparer<ParamItem>
    {
        /// <inheritdoc/>
        public bool Equals(ParamItem x, ParamItem y)
        {
            // A null on either side, even two nulls, compares unequal.
            if (x is null || y is null)
                return false;

            if (x.ParamType != y.ParamType)
                return false;

            // Built-in parameters match on Id alone; name and data type are ignored.
            if (x.ParamType == ParamType.Built)
                return x.Id == y.Id;

            // Shared parameters need Guid, Name and ParamDataType all to match.
            if (x.ParamType == ParamType.Shared)
                return x.Guid == y.Guid
                       && x.Name == y.Name
                       && x.ParamDataType == y.ParamDataType;

            if (x.ParamType == ParamType.Project)
                return x.Name == y.Name
                       && x.ParamDataType == y.ParamDataType;

            // Reached only for a ParamType outside the three known members.
            return false;
        }

        /// <inheritdoc/>
        public int GetHashCode(ParamItem obj)
        {
            int hash = 17;

            switch (obj.ParamType)
            {
                case ParamType.Built:
                    {
                        // Example: 17 * 23 = 391, so a built-in item hashes to 391 plus its Id
                        // hash; any overflow wraps unless checked arithmetic is on.
                        hash = (hash * 23) + obj.Id.GetHashCode();
                        break;
                    }

                case ParamType.Shared:
                    {
                        hash = (hash * 23) + obj.Guid.GetHashCode();
                        hash = (hash * 23) + (obj.Name?.GetHashCode() ?? 0);
                        hash = (hash * 23) + obj.ParamDataType.GetHashCode();
                        break;
                    }

                case ParamType.Project:
                    {
                        hash = (hash * 23) + (obj.Name?.GetHashCode() ?? 0);
                        hash = (hash * 23) + obj.ParamDataType.GetHashCode();
                        break;
                    }
            }

            return hash;
        }
    }
}
