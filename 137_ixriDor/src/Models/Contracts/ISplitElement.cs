/*
 * Splittable element reporting top and bottom Z and applicable splitters.
 */
namespace ixriDor.Models.Contracts;

public interface ISplitElement
{
    bool CanBeSplittedBy(ISplitByElement splitByElement);

    double GetTopZ();

    double GetBottomZ();
}
