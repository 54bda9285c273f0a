/*
 * Kinds of junction fitting; the selection filter rejects anything classified Unknown.
 */
namespace zenneTec.Enums;

public enum JunctionKind
{
    Unknown,

    Tee,

    Tap
}
