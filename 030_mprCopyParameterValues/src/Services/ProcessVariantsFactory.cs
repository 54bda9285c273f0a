/*
 * Supplies the available copy process variants, each resolved from the models factory, in a fixed
 * order: self copy, source to targets, host to children, parent to nested family, group to
 * children.
 */
namespace mprCopyParameterValues.Services;

using System.Collections.Generic;
using ModPlusAPI.Services;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.ViewModels.ProcessVariants;

public class ProcessVariantsFactory
{
    private readonly ModelsFactory _modelsFactory;

    public ProcessVariantsFactory(ModelsFactory modelsFactory)
    {
        _modelsFactory = modelsFactory;
    }

    /// <summary>
    /// Variants are resolved lazily, each time the sequence is enumerated.
    /// </summary>
    public IEnumerable<IProcessVariant> GetVariants()
    {
        yield return _modelsFactory.Get<SelfCopyProcessVariant>();
        yield return _modelsFactory.Get<SourceToTargetsCopyProcessVariant>();
        yield return _modelsFactory.Get<HostToChildrenCopyProcessVariant>();
        yield return _modelsFactory.Get<ParentToNestedFamilyCopyProcessVariant>();
        yield return _modelsFactory.Get<GroupToChildrenCopyProcessVariant>();
    }
}
