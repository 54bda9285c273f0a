using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprCopyParameterValues.Abstractions;

namespace mprCopyParameterValues.ViewModels.ProcessVariants
{
    /// <summary>
    /// HostToChildren process variant view model
    /// </summary>
    public class HostToChildrenCopyProcessVariant : ObservableObject, IProcessVariant
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HostToChildrenCopyProcessVariant"/> class.
        /// </summary>
        /// <param name="modelsFactory">Models factory</param>
        public HostToChildrenCopyProcessVariant(ModelsFactory modelsFactory)
        {
            Name = Language.GetItem("cn3");
            // Host-to-children is the only variant that ProcessCommand refuses to run without
            // additional elements. That is why the selection controls for them are visible here.
            RuleSet = modelsFactory.Get<CopyRuleSet>();
            FilePrefix = "HC";
            XmlNodeName = "HostToChildren";

            SetupRulesSet();
        }

        /// <summary>
        /// Name for display
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Saved files prefix
        /// </summary>
        public string FilePrefix { get; }

        /// <summary>
        /// XML element name for rule set
        /// </summary>
        public string XmlNodeName { get; }

        /// <summary>
        /// Copy rules
        /// </summary>
        public CopyRuleSet RuleSet { get; }

        private void SetupRulesSet()
        {
            RuleSet.CanPickSampleSourceElement = true;
            RuleSet.CanPickSampleTargetElement = true;
            RuleSet.IsVisibleAdditionalElementsApplyFilter = true;
            RuleSet.IsVisibleAdditionalElementsSelectionControls = true;
            // Offers host object categories in the processed elements filter.
            RuleSet.ProcessedElementsApplyFilter.ShowHostObjectsCategories = true;

            RuleSet.SampleSourceElementHeader = Language.GetItem("h14");
            RuleSet.SampleSourceElementToolTip = Language.GetItem("h15");
            RuleSet.SampleTargetElementHeader = Language.GetItem("h16");
            RuleSet.SampleTargetElementToolTip = Language.GetItem("h17");
            RuleSet.ProcessedElementsHeader = Language.GetItem("h31");
            RuleSet.ProcessedElementsToolTip = Language.GetItem("h32");
            RuleSet.AdditionalElementsHeader = Language.GetItem("h33");
            RuleSet.AdditionalElementsToolTip = Language.GetItem("h34");
        }
    }
}
