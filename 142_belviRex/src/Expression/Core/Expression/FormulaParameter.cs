namespace Expression.Core.Expression
{
    /// <summary>
    /// Формула, используемая в качестве параметра
    /// </summary>
    public class FormulaParameter
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterIdentifier">Идентификатор параметра</param>
        /// <param name="formulaKey">Ключ формулы</param>
        public FormulaParameter(string parameterIdentifier, string formulaKey)
        {
            // Both values are kept exactly as given, with no null or empty check, so a formula key
            // may be null.
            ParameterIdentifier = parameterIdentifier;
            FormulaKey = formulaKey;
        }

        /// <summary>
        /// Идентификатор параметра
        /// </summary>
        public string ParameterIdentifier { get; }

        /// <summary>
        /// Ключ формулы
        /// </summary>
        public string FormulaKey { get; }
    }
}
