using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprCopyParameterValues.Abstractions;

namespace mprCopyParameterValues.ViewModels.ProcessVariants
{
    /// <summary>
    /// SourceToTargets process variant view model
    /// </summary>
    public class SourceToTargetsCopyProcessVariant : ObservableObject, IProcessVariant
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceToTargetsCopyProcessVariant"/> class.
        /// </summary>
        /// <param name="modelsFactory">Models factory</param>
        public SourceToTargetsCopyProcessVariant(ModelsFactory modelsFactory)
        {
            Name = Language.GetItem("cn2");
            FilePrefix = "ST";
            XmlNodeName = "SourceToTargets";
            RuleSet = modelsFactory.Get<CopyRuleSet>();
            SetupRulesSet();
        }

        /// <summary>
        /// Name to display
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// File prefix for saving copy rule
        /// </summary>
        public string FilePrefix { get; }

        /// <summary>
        /// XML element name for copy rules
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
            // Only this variant lets the sample source come from a linked model.
            RuleSet.CanPickSampleSourceElementFromLink = true;
            RuleSet.SampleSourceElementHeader = Language.GetItem("h12");
            RuleSet.SampleSourceElementToolTip = Language.GetItem("h13");
            RuleSet.SampleTargetElementHeader = Language.GetItem("h16");
            RuleSet.SampleTargetElementToolTip = Language.GetItem("h17");
            RuleSet.ProcessedElementsHeader = Language.GetItem("h28");
            RuleSet.ProcessedElementsToolTip = Language.GetItem("h30");
        }
    }
}
