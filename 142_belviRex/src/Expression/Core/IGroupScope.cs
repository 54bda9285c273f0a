using System;
using System.Collections.Generic;
using Expression.Core.Enums;

namespace Expression.Core
{
    /// <summary>
    /// The group of elements in which a formula is evaluated (grouping functions GSum, GCount, GIndex ...)
    /// </summary>
    public interface IGroupScope
    {
        /// <summary>
        /// Values of the expression, one for each element of the role in the group
        /// </summary>
        /// <param name="role">Role of the elements</param>
        /// <param name="body">The expression</param>
        /// <param name="evaluateForCurrentDonor">Evaluates the expression for the current element</param>
        List<string> Evaluate(GroupDonorRole role, string body, Func<string> evaluateForCurrentDonor);

        /// <summary>
        /// Number of elements of the role in the group
        /// </summary>
        /// <param name="role">Role of the elements</param>
        int GetCount(GroupDonorRole role);

        /// <summary>
        /// Number of the current row of the group, from 1
        /// </summary>
        int CurrentIndex { get; }
    }
}
