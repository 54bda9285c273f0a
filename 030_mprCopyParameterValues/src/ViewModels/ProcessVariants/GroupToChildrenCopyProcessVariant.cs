using RenbeRia.Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprCopyParameterValues.Abstractions;

namespace mprCopyParameterValues.ViewModels.ProcessVariants
{
    /// <summary>
    /// GroupToChildren process variant view model
    /// </summary>
    public class GroupToChildrenCopyProcessVariant : ObservableObject, IProcessVariant
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupToChildrenCopyProcessVariant"/> class.
        /// </summary>
        /// <param name="modelsFactory">Models factory</param>
        public GroupToChildrenCopyProcessVariant(ModelsFactory modelsFactory)
        {
            // The file prefix and node name must stay unchanged, or configurations saved under the
            // old values stop being found when loading.
            Name = Language.GetItem("cn5");
            FilePrefix = "GC";
            XmlNodeName = "GroupToChildren";

            RuleSet = modelsFactory.Get<CopyRuleSet>();
            // Restricts selection of the processed elements to group instances.
            RuleSet.SelectOnlyGroupInstances = true;

            SetupRulesSet();
        }

        /// <summary>
        /// Variant name for display
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Saved files prefix
        /// </summary>
        public string FilePrefix { get; }

        /// <summary>
        /// Xml element name for saving copy rules
        /// </summary>
        public string XmlNodeName { get; }

        /// <summary>
        /// Rule set
        /// </summary>
        public CopyRuleSet RuleSet { get; }

        private void SetupRulesSet()
        {
            RuleSet.CanPickSampleSourceElement = true;
            RuleSet.CanPickSampleTargetElement = true;
            RuleSet.IsVisibleAdditionalElementsApplyFilter = true;
            // Additional elements are not picked by hand here. Only their filter is shown.
            RuleSet.IsVisibleAdditionalElementsSelectionControls = false;
            // Processed elements are filtered by category scope.
            RuleSet.ProcessedElementApplyFilterControlScope = ElementApplyFilterControlScope.Categories;

            RuleSet.SampleSourceElementHeader = Language.GetItem("h67");
            RuleSet.SampleSourceElementToolTip = Language.GetItem("h68");
            RuleSet.SampleTargetElementHeader = Language.GetItem("h69");
            RuleSet.SampleTargetElementToolTip = Language.GetItem("h70");
            RuleSet.ProcessedElementsHeader = Language.GetItem("h71");
            RuleSet.ProcessedElementsToolTip = Language.GetItem("h72");
            RuleSet.AdditionalElementsHeader = Language.GetItem("h73");
            RuleSet.AdditionalElementsToolTip = Language.GetItem("h74");
        }
    }
}
