/*
 * Extension methods that write an AreaReinforcement element's built-in parameters: bar type,
 * spacing and on/off state for each of the four layers (top and bottom, direction 1 and direction
 * 2). SetAreaReinforcementGeneralParameters is the composite entry point: it reads the background
 * step values from SlabReinforcementData, passes them through MmToFt, and calls the
 * single-parameter setters for types, then spacings, then the direction switches. Every setter
 * reaches its parameter through get_Parameter with a null-conditional, so if the element does not
 * expose that parameter the write is skipped silently and nothing is reported.
 */
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using Autodesk.Revit.DB.Structure;
using pelleLia.Models.ReinforcementAdvancedData;

namespace pelleLia.Utils
{
    public static class AreaReinforcementExtensions
    {
        /// <summary>
        /// Applies one slab's background mesh settings to an existing area reinforcement; the four
        /// bar types are passed in separately, while spacings and the create mode come from rd.
        /// Major maps to the DIR_1 parameters and Minor to DIR_2, so the longitudinal values go to
        /// DIR_1 and the transverse values to DIR_2.
        /// </summary>
        public static void SetAreaReinforcementGeneralParameters(
            this AreaReinforcement areaReinforcement,
            SlabReinforcementData rd,
            RebarBarType topMeshLongitudinalRebarBarType,
            RebarBarType topMeshTransverseRebarBarType,
            RebarBarType bottomMeshLongitudinalRebarBarType,
            RebarBarType bottomMeshTransverseRebarBarType)
        {
            // Each step is passed through MmToFt before being written as a spacing, so rd is
            // expected to hold the steps in the unit that helper converts from; a raw value here
            // would be taken by the parameter as-is.
            var topMeshLongitudinalRebarStep = rd.BackgroundTopMeshLongitudinalWorkingRebarStep.MmToFt();
            var topMeshTransverseRebarStep = rd.BackgroundTopMeshTransverseWorkingRebarStep.MmToFt();
            var bottomMeshLongitudinalRebarStep = rd.BackgroundBottomMeshLongitudinalWorkingRebarStep.MmToFt();
            var bottomMeshTransverseRebarStep = rd.BackgroundBottomMeshTransverseWorkingRebarStep.MmToFt();

            // Тип стержня верхней ф/а сетки вдоль плиты
            areaReinforcement.SetTopMajorBarType(topMeshLongitudinalRebarBarType);
            // Тип стержня верхней ф/а сетки поперёк плиты
            areaReinforcement.SetTopMinorBarType(topMeshTransverseRebarBarType);
            // Шаг верхней ф/а сетки вдоль плиты
            areaReinforcement.SetTopMajorSpacing(topMeshLongitudinalRebarStep);
            // Шаг верхней ф/а сетки поперёк плиты
            areaReinforcement.SetTopMinorSpacing(topMeshTransverseRebarStep);

            // Тип стержня нижней ф/а сетки вдоль плиты
            areaReinforcement.SetBottomMajorBarType(bottomMeshLongitudinalRebarBarType);
            // Тип стержня нижней ф/а сетки поперёк плиты
            areaReinforcement.SetBottomMinorBarType(bottomMeshTransverseRebarBarType);
            // Шаг нижней ф/а сетки вдоль плиты
            areaReinforcement.SetBottomMajorSpacing(bottomMeshLongitudinalRebarStep);
            // Шаг нижней ф/а сетки поперёк плиты
            areaReinforcement.SetBottomMinorSpacing(bottomMeshTransverseRebarStep);

            // Only the two single-direction modes change the active flags; any other
            // BackgroundCreate value leaves all four flags as the element already had them, which
            // is how both directions stay on.
            switch (rd.BackgroundCreate)
            {
                case Enums.BackgroundCreate.OnlyLongitudinal:
                    // Вверху / Внизу -> не создавать арматуру поперёк плиты
                    areaReinforcement.SetTopMinorBarOnOff(false);
                    // The same direction is switched off on both the top and the bottom layer, so
                    // the two meshes always keep matching directions.
                    areaReinforcement.SetBottomMinorBarOnOff(false);
                    break;
                case Enums.BackgroundCreate.OnlyTransverse:
                    // Вверху / Внизу -> не создавать арматуру вдоль плиты
                    areaReinforcement.SetTopMajorBarOnOff(false);
                    areaReinforcement.SetBottomMajorBarOnOff(false);
                    break;
            }
        }

        // IsUsedTopMeshLongitudinalRebar BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_1
        public static void SetTopMajorBarOnOff(this AreaReinforcement areaReinforcement, bool isActive)
        {
            // The flag is an integer parameter, so true is written as 1 and false as 0.
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_1)?
                .Set(isActive ? 1 : 0);
        }

        // IsUsedTopMeshTransverseRebar BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_2
        public static void SetTopMinorBarOnOff(this AreaReinforcement areaReinforcement, bool isActive)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_2)?
                .Set(isActive ? 1 : 0);
        }

        // IsUsedBottomMeshLongitudinalRebar BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1
        public static void SetBottomMajorBarOnOff(this AreaReinforcement areaReinforcement, bool isActive)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1)?
                .Set(isActive ? 1 : 0);
        }

        // IsUsedBottomMeshTransverseRebar BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2
        public static void SetBottomMinorBarOnOff(this AreaReinforcement areaReinforcement, bool isActive)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2)?
                .Set(isActive ? 1 : 0);
        }

        // TopMeshLongitudinalRebarBarType BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_1
        public static void SetTopMajorBarType(this AreaReinforcement areaReinforcement, RebarBarType rebarBarType)
        {
            // Stores the bar type by element id; a null rebarBarType throws a
            // NullReferenceException whenever the parameter exists, because .Id is read before
            // Set.
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_1)?
                .Set(rebarBarType.Id);
        }

        // TopMeshTransverseRebarBarType BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_2
        public static void SetTopMinorBarType(this AreaReinforcement areaReinforcement, RebarBarType rebarBarType)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_2)?
                .Set(rebarBarType.Id);
        }

        // BottomMeshLongitudinalRebarBarType BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_1
        public static void SetBottomMajorBarType(this AreaReinforcement areaReinforcement, RebarBarType rebarBarType)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_1)?
                .Set(rebarBarType.Id);
        }

        // BottomMeshTransverseRebarBarType BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_2
        public static void SetBottomMinorBarType(this AreaReinforcement areaReinforcement, RebarBarType rebarBarType)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_2)?
                .Set(rebarBarType.Id);
        }

        // TopMeshLongitudinalRebarStep BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_1
        public static void SetTopMajorSpacing(this AreaReinforcement areaReinforcement, double spacing)
        {
            // The spacing is written unchanged, with no conversion, so the caller must already
            // pass it in the parameter's internal unit, as SetAreaReinforcementGeneralParameters
            // does after MmToFt.
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_1)?
                .Set(spacing);
        }

        // TopMeshTransverseRebarStep BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_2
        public static void SetTopMinorSpacing(this AreaReinforcement areaReinforcement, double spacing)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_2)?
                .Set(spacing);
        }

        // BottomMeshLongitudinalRebarStep BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_1
        public static void SetBottomMajorSpacing(this AreaReinforcement areaReinforcement, double spacing)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_1)?
                .Set(spacing);
        }

        // BottomMeshTransverseRebarStep BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_2
        public static void SetBottomMinorSpacing(this AreaReinforcement areaReinforcement, double spacing)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_2)?
                .Set(spacing);
        }

        // AdditionalTopCoverOffset
        public static void SetAdditionalTopCoverOffset(this AreaReinforcement areaReinforcement, double offset)
        {
            // The offset is written without conversion; the caller supplies it already in the
            // parameter's unit.
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ADDL_TOP_OFFSET)?
                .Set(offset);
        }

        // AdditionalBottomCoverOffset
        public static void SetAdditionalBottomCoverOffset(this AreaReinforcement areaReinforcement, double offset)
        {
            // Same as the top offset but for REBAR_SYSTEM_ADDL_BOTTOM_OFFSET; the value is also
            // written without conversion.
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ADDL_BOTTOM_OFFSET)?
                .Set(offset);
        }

        /// <summary>
        /// Writes REBAR_SYSTEM_ACTIVE_TOP_DIR_2, the same parameter as SetTopMinorBarOnOff, using
        /// the same 1/0 encoding.
        /// </summary>
        public static void SetTopMinorDirection(this AreaReinforcement areaReinforcement, bool onOff)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_2)?
                .Set(onOff ? 1 : 0);
        }

        /// <summary>
        /// Writes REBAR_SYSTEM_ACTIVE_TOP_DIR_1, the same parameter as SetTopMajorBarOnOff.
        /// </summary>
        public static void SetTopMajorDirection(this AreaReinforcement areaReinforcement, bool onOff)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_1)?
                .Set(onOff ? 1 : 0);
        }

        /// <summary>
        /// Writes REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2, the same parameter as SetBottomMinorBarOnOff.
        /// </summary>
        public static void SetBottomMinorDirection(this AreaReinforcement areaReinforcement, bool onOff)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2)?
                .Set(onOff ? 1 : 0);
        }

        /// <summary>
        /// Writes REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1, the same parameter as SetBottomMajorBarOnOff.
        /// </summary>
        public static void SetBottomMajorDirection(this AreaReinforcement areaReinforcement, bool onOff)
        {
            areaReinforcement
                .get_Parameter(BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1)?
                .Set(onOff ? 1 : 0);
        }
    }
}
