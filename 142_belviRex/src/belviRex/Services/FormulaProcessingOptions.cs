/*
 * A plain data holder for three boolean switches with public setters.
 */
namespace belviRex.Services
{
    internal class FormulaProcessingOptions
    {
        public bool HasSourceElement { get; set; }
        public bool WritePlayResult { get; set; }
        public bool CheckState { get; set; }
    }
}
