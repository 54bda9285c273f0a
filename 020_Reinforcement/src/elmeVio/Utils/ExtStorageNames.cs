/*
 * String constants used as names, a parameter name and four reinforcement-type values. AllNames
 * builds a new array on every read from the current values of the four type fields, leaving out
 * ExtParameterName.
 */
namespace elmeVio.Utils
{
    public static class ExtStorageNames
    {
        public static string[] AllNames => new[] { ColumnWorkingRebar, ColumnWorkingRebarAdditionalJoint, ColumnTransverseRebar, ColumnPlateJoints };
        public static string ExtParameterName = "ModPlus_ReinforcementType";
        public static string ColumnWorkingRebar = "ColumnWorkingRebar";
        public static string ColumnWorkingRebarAdditionalJoint = "ColumnWorkingRebarAdditionalJoint";
        public static string ColumnTransverseRebar = "ColumnTransverseRebar";
        public static string ColumnPlateJoints = "ColumnPlateJoints";
    }
}
