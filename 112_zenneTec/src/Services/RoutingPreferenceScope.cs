/*
 * Switches a curve type's PreferredJunctionType to a required value on construction and remembers
 * the old value so TryRestore can put it back. Nothing is written when the type is null, invalid
 * or already set as required, and TryRestore then reports success without writing. Any write to
 * the type needs an open Revit transaction.
 */
using Autodesk.Revit.DB;

namespace zenneTec.Services
{
    /// <summary>
    /// Временная смена PreferredJunctionType в типе MEP-линии с возможностью восстановления
    /// </summary>
    public sealed class RoutingPreferenceScope
    {
        private readonly MEPCurveType _curveType;
        private readonly JunctionType _originalJunctionType;
        private readonly bool _junctionTypeChanged;

        public RoutingPreferenceScope(MEPCurveType curveType, JunctionType requiredJunctionType)
        {
            _curveType = curveType;

            // A null or invalid type leaves the scope inert, and restoring then counts as success.
            if (_curveType == null || !_curveType.IsValidObject)
                return;

            _originalJunctionType = _curveType.PreferredJunctionType;

            if (_originalJunctionType == requiredJunctionType)
                return;

            _curveType.PreferredJunctionType = requiredJunctionType;
            _junctionTypeChanged = true;
        }

        /// <summary>
        /// Восстановить исходный режим соединения
        /// </summary>
        public bool TryRestore()
        {
            // If nothing was changed, there is nothing to restore.
            if (!_junctionTypeChanged)
                return true;

            // Returns false when the type became invalid after the change, since the old value can
            // no longer be written.
            if (_curveType == null || !_curveType.IsValidObject)
            {
                return false;
            }

            try
            {
                _curveType.PreferredJunctionType = _originalJunctionType;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
