namespace Reinforcement.Common.Models.WorkRebarsPosition
{
    /// <summary>
    /// Object for correct rebar numbering
    /// </summary>
    public class WorkRebarNumber
    {
        /// <summary>
        /// Initializes a new instance of <see cref="WorkRebarNumber"/>
        /// </summary>
        /// <param name="rebarData"></param>
        /// <param name="number"> A number </param>
        public WorkRebarNumber(WorkRebarData rebarData, int number)
        {
            IntegerNumber = number;
            RebarData = rebarData;
            Prefix = rebarData.GetPrefixForNumber();
            // Fixed at construction, e.g. prefix "tl" and number 3 give "tl3"; later changes to
            // the data do not update it.
            DisplayNumber = $"{Prefix}{number}";
        }

        /// <summary>
        /// Rebar data
        /// </summary>
        public WorkRebarData RebarData { get; }

        /// <summary>
        /// Rebar position
        /// </summary>
        public RelativeWorkRebarPosition RelativePosition => RebarData.RelativeWorkRebarPosition;

        /// <summary>
        /// Integer presentation of number
        /// </summary>
        public int IntegerNumber { get; }

        /// <summary>
        /// Gets prefix
        /// </summary>
        public string Prefix { get; }

        /// <summary>
        /// Gets string mark for user display
        /// </summary>
        public string DisplayNumber { get; }

        /// <summary>
        /// Rebar display number checking
        /// </summary>
        /// <param name="otherRebarNumber"> </param>
        /// <returns></returns>
        public bool IsEqualTo(WorkRebarNumber otherRebarNumber)
        {
            // Numbers match by display text alone, so the same prefix and integer count as equal
            // across different rebars.
            return DisplayNumber == otherRebarNumber.DisplayNumber;
        }

        public override string ToString()
        {
            return DisplayNumber;
        }
    }
}
