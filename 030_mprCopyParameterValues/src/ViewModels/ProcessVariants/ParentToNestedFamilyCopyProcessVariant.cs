using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprCopyParameterValues.Abstractions;

namespace mprCopyParameterValues.ViewModels.ProcessVariants
{
    /// <summary>
    /// ParentToNestedFamily process variant view model
    /// </summary>
    public class ParentToNestedFamilyCopyProcessVariant : ObservableObject, IProcessVariant
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParentToNestedFamilyCopyProcessVariant"/> class.
        /// </summary>
        /// <param name="modelsFactory">Models factory</param>
        public ParentToNestedFamilyCopyProcessVariant(ModelsFactory modelsFactory)
        {
            Name = Language.GetItem("cn4");
            FilePrefix = "PN";
            XmlNodeName = "ParentToNestedFamily";

            // Selection filter
            RuleSet = modelsFactory.Get<CopyRuleSet>();
            // Only family instances can be selected as processed elements.
            RuleSet.SelectOnlyFamilyInstances = true;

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
            // The additional elements filter is shown, but their selection controls keep the rule
            // set's defaults.
            RuleSet.IsVisibleAdditionalElementsApplyFilter = true;

            RuleSet.SampleSourceElementHeader = Language.GetItem("h57");
            RuleSet.SampleSourceElementToolTip = Language.GetItem("h58");
            RuleSet.SampleTargetElementHeader = Language.GetItem("h59");
            RuleSet.SampleTargetElementToolTip = Language.GetItem("h60");
            RuleSet.ProcessedElementsHeader = Language.GetItem("h61");
            RuleSet.ProcessedElementsToolTip = Language.GetItem("h62");
            RuleSet.AdditionalElementsHeader = Language.GetItem("h63");
            RuleSet.AdditionalElementsToolTip = Language.GetItem("h64");
        }
    }
}
