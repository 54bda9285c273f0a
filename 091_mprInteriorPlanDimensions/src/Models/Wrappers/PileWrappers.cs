/*
 * Adds nothing to BaseVerticalElementWrapper; all behaviour comes from that base class.
 */
namespace mprInteriorPlanDimensions.Models.Wrappers
{
    public class PileWrappers : BaseVerticalElementWrapper
    {
        public PileWrappers(SelectedElementWrapper selectedElement)
            : base(selectedElement)
        {
        }
    }
}
