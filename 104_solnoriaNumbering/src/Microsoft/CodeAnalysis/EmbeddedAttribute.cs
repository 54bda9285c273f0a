/*
 * Declares a marker attribute with no members. It can be applied once to most kinds of declaration
 * and is left out of code coverage figures.
 */
namespace Microsoft.CodeAnalysis;
using System;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable CS1591
[AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.GenericParameter | AttributeTargets.Event | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false)]
[ExcludeFromCodeCoverage]
internal sealed class EmbeddedAttribute : Attribute
{
}
