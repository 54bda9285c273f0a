/*
 * Keeps a list copy of the given array; a null array makes ToList throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace belviRex.Models;

internal class MultiBindingParameters
{
    public MultiBindingParameters(object[] parameters)
    {
        Parameters = parameters.ToList();
    }

    public List<object> Parameters { get; }
}
