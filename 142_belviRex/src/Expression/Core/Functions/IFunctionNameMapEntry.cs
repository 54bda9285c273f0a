using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    /// <summary>
    /// A user's name of a function, used in formulas beside its own name
    /// </summary>
    public interface IFunctionNameMapEntry
    {
        /// <summary>
        /// The function
        /// </summary>
        ExpressionFunction Function { get; }

        /// <summary>
        /// The user's name of the function
        /// </summary>
        string Name { get; }
    }
}
