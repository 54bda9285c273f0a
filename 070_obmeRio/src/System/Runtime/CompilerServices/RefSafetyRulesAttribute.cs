#if !NET7_0_OR_GREATER
namespace System.Runtime.CompilerServices;

/// <summary>Indicates which version of C# ref safety rules were used when compiling a module.</summary>
[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    /// <summary>Gets the version.</summary>
    public int Version { get; }

    /// <summary>Initializes an instance of the <see cref="RefSafetyRulesAttribute"/> class.</summary>
    /// <param name="version">The version.</param>
    public RefSafetyRulesAttribute(int version) => this.Version = version;
}
#endif
