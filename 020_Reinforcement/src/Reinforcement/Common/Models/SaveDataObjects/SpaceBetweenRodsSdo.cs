/*
 * Save data object that holds one spacing between rods on a rebar line.
 */
namespace Reinforcement.Common.Models.SaveDataObjects
{
    public class SpaceBetweenRodsSdo
    {
        public double Space { get; set; }
    }
}
