/*
 * View control bound to a single split method by its value.
 */
using ixriDor.Enums;

namespace ixriDor.Views.Contracts;

public interface ISplitMethodControl
{
    SplitMethod SplitMethod { get; }
}
