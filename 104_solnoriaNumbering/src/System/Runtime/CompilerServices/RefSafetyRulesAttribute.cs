/*
 * Defines a module-level attribute that stores one integer version, passed to its constructor and
 * exposed as a read-only field.
 */
namespace System.Runtime.CompilerServices;

using System;
using System.ComponentModel;

[EditorBrowsable(EditorBrowsableState.Never)]
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    public readonly int Version;

    public RefSafetyRulesAttribute(int version) => this.Version = version;
}
