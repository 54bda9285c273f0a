/*
 * Holds a multi-binding's values as a list copied from the given array.
 */
using System.Collections.Generic;
using System.Linq;

namespace dalnoRex.Models
{
    internal class MultiBindingParameters
    {
        public MultiBindingParameters(object[] parameters)
        {
            Parameters = parameters.ToList();
        }

        public List<object> Parameters { get; }
    }
}
