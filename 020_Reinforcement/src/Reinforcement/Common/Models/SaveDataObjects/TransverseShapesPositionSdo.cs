/*
 * Save data object for transverse shape placement: a display size plus the list of shapes, which
 * starts empty.
 */
using System.Collections.Generic;

namespace Reinforcement.Common.Models.SaveDataObjects
{
    public class TransverseShapesPositionSdo
    {
        public string DisplaySize { get; set; }

        public List<TransverseShapeSdo> Shapes { get; set; } =
            new List<TransverseShapeSdo>();
    }
}
