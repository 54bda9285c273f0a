/*
 * Formula and value text pair that raises property change notifications.
 */
using System.ComponentModel;

namespace dalnoRex.Abstractions
{
    public interface IFamilyParameterValue : INotifyPropertyChanged
    {
        string Formula { get; set; }

        string Value { get; set; }
    }
}
