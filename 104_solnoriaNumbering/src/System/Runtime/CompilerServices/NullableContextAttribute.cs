/*
 * Defines an attribute recording one byte flag on a method, type or delegate, set by its
 * constructor and read from a public field.
 */
namespace System.Runtime.CompilerServices;

using System;
using System.ComponentModel;

[EditorBrowsable(EditorBrowsableState.Never)]
[AttributeUsage(
    AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Struct |
    AttributeTargets.Interface | AttributeTargets.Delegate,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableContextAttribute : Attribute
{
    public readonly byte Flag;

    public NullableContextAttribute(byte flag) => Flag = flag;
}
