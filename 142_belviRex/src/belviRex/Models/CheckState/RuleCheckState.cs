/*
 * Records a rule's integer id and its IsChecked flag; the empty constructor leaves Id at 0 and
 * IsChecked false.
 */
namespace belviRex.Models.CheckState
{
    public class RuleCheckState
    {
        public RuleCheckState()
        {
        }
        
        public RuleCheckState(Rule rule)
        {
            Id = rule.Id;
            IsChecked = rule.IsChecked;
        }

        public int Id { get; set; }

        public bool IsChecked { get; set; }
    }
}
