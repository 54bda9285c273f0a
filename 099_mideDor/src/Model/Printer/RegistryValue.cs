/*
 * An immutable data holder for one registry entry: the key address, the value name, the value
 * itself and its kind, which defaults to String when not given.
 */
using Microsoft.Win32;

namespace mideDor.Model.Printer
{
    public class RegistryValue
    {
        public RegistryValue(string address, string property, object value, RegistryValueKind registryValueKind = RegistryValueKind.String)
        {
            Address = address;
            Property = property;
            Value = value;
            RegistryValueKind = registryValueKind;
        }

        public string Address { get; }

        public string Property { get; }

        public object Value { get; }

        public RegistryValueKind RegistryValueKind { get; }
    }
}
