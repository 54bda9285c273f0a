namespace Expression.Core.Expression
{
    /// <summary>Holds a value for a formula key</summary>
    public class ValueHolder
    {
        /// <summary>Initializes a new instance of the <see cref="ValueHolder"/> class.</summary>
        /// <param name="formulaKey">Formula key</param>
        /// <param name="value">Value</param>
        public ValueHolder(string formulaKey, string value)
        {
            // Both values are stored as given, including null.
            FormulaKey = formulaKey;
            Value = value;
        }

        /// <summary>Gets the formula key</summary>
        public string FormulaKey { get; }

        /// <summary>Gets the value</summary>
        public string Value { get; }
    }
}
