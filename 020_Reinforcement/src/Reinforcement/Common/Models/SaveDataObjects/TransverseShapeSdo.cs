/*
 * Save data object for one transverse shape: its definition, bar type, hook type, spiral settings,
 * parameters and the numbers of the rods it covers.
 */
using System.Collections.Generic;
using Reinforcement.Common.Enums;

namespace Reinforcement.Common.Models.SaveDataObjects
{
    public class TransverseShapeSdo
    {
        public TransverseShapeDefinitionSdo Definition { get; set; }

        public RebarBarTypeWrapper RebarBarTypeWrapper { get; set; }

        public TransverseShapeHookType HookType { get; set; }

        public int SpiralPitch { get; set; }

        public string SpiralRebarRadiusConstraintParameterName { get; set; }

        public RebarParameters Parameters { get; set; }

        /// <summary>
        /// This list has no initializer, so it is null unless a value is assigned.
        /// </summary>
        public List<string> CoveredRodsNumbers { get; set; }
    }
}
