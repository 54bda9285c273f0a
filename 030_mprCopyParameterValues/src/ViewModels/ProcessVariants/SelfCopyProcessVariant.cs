using System.Windows;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprCopyParameterValues.Abstractions;

namespace mprCopyParameterValues.ViewModels.ProcessVariants
{
    /// <summary>
    /// SelfCopy process variant view model
    /// </summary>
    public class SelfCopyProcessVariant : ObservableObject, IProcessVariant
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelfCopyProcessVariant"/> class.
        /// </summary>
        /// <param name="modelsFactory">Models factory</param>
        public SelfCopyProcessVariant(ModelsFactory modelsFactory)
        {
            Name = Language.GetItem("cn1");
            RuleSet = modelsFactory.Get<CopyRuleSet>();
            FilePrefix = "SC";
            XmlNodeName = "SelfCopy";

            SetupRulesSet();
        }

        /// <summary>
        /// Вариант для отображения
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Префикс файла сохраненных настроек
        /// </summary>
        public string FilePrefix { get; }

        /// <summary>
        /// Назавание записи Xml для сохранения правил копирования
        /// </summary>
        public string XmlNodeName { get; }

        /// <summary>
        /// Правила копирования
        /// </summary>
        public CopyRuleSet RuleSet { get; }

        private void SetupRulesSet()
        {
            RuleSet.CanPickSampleSourceElement = true;
            // The target sample follows the source sample, since source and target are the same
            // element.
            RuleSet.SetSampleSourceElementToSampleTargetElement = true;
            // The target sample column sizes itself automatically.
            RuleSet.SampleTargetElementColumnWidth = GridLength.Auto;
            RuleSet.SampleSourceElementHeader = Language.GetItem("h10");
            RuleSet.SampleSourceElementToolTip = Language.GetItem("h11");
            RuleSet.ProcessedElementsHeader = Language.GetItem("h28");
            RuleSet.ProcessedElementsToolTip = Language.GetItem("h29");
        }
    }
}
