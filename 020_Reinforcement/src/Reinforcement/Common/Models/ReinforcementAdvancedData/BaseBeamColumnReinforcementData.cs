/*
 * Extends the shared reinforcement data with two abstract hooks that derived types implement: one
 * places work rebars and one places transverse shapes from save data objects.
 */
using Reinforcement.Common.Models.SaveDataObjects;

namespace Reinforcement.Common.Models.ReinforcementAdvancedData
{
    public abstract class BaseBeamColumnReinforcementData : BaseReinforcementData
    {
        protected abstract void TrySetWorkRebarPositions(BaseWorkRebarsPositionSdo sdo);

        protected abstract void TrySetTransverseShapesPosition(TransverseShapesPositionSdo sdo);
    }
}
