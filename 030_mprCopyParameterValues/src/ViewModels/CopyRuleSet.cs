/*
 * Holds an ordered list of parameter copy rules together with the options, element filters and
 * picked elements they work with, and saves and restores all of it as XML. Rules are created
 * through the models factory, get this set as their parent and go into a private collection that
 * the UI sees only through a read-only wrapper. The selection commands hide the dialog while the
 * user picks in Revit, ask the selection services for elements or a sample element, and show the
 * dialog again in a finally block. SetFromXElement rebuilds the rules from the names of the child
 * elements that GetAsXElement writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Enums;
using RenbeRia.Utils;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.Enums;
using mprCopyParameterValues.Services;
using mprCopyParameterValues.ViewModels.CopyRules;
using mprCopyParameterValues.ViewModels.Patterns;

namespace mprCopyParameterValues.ViewModels
{
    /// <summary>
    /// Набор правил копирования
    /// </summary>
    public class CopyRuleSet : ObservableObject, IXmlSaveable
    {
        /// <summary>
        /// Backing list of rules, changed only by AddRule, RemoveRule, ClearRules and
        /// SetFromXElement; outside code reaches it through CopyRules, so a rule cannot be added
        /// without passing through code that sets ParentRuleSet.
        /// </summary>
        private readonly ObservableCollection<BaseParameterCopyRule> _copyRules;
        /// <summary>
        /// Source of new rule instances and of both apply filters; rules created here during
        /// loading and from AddRuleCommand all come from this factory.
        /// </summary>
        private readonly ModelsFactory _modelsFactory;
        private readonly RevitSelectionService _revitSelectionService;
        private readonly ElementsSelectionService _elementsSelectionService;
        private CopyRuleType _selectedCopyRuleType;
        private bool _tryConvertBetweenStorageTypes;
        private bool _overwriteExistingValues;
        private SelectionVariant _processedElementsSelectionVariant;
        private SelectionVariant _additionalElementsSelectionVariant;
        /// <summary>
        /// Sample elements picked by the user; setting either one also drives the matching
        /// CanSelectParametersNamesFrom... flag through its property setter.
        /// </summary>
        private RevitElementWrapper _sampleSourceElement;
        private bool _canPickSampleSourceElement;
        private bool _canPickSampleSourceElementFromLink;
        private RevitElementWrapper _sampleTargetElement;
        private bool _canPickSampleTargetElement;

        /// <summary>
        /// Область применения фильтра обрабатываемых элементов
        /// </summary>
        public ElementApplyFilterControlScope ProcessedElementApplyFilterControlScope { get; set; }
        
        /// <summary>
        /// Обрабатываемые элементы
        /// </summary>
        public List<Element> ProcessedElements { get; private set; } = new List<Element>();
        
        /// <summary>
        /// Дополнительные элементы
        /// </summary>
        public List<Element> AdditionalElements { get; private set; } = new List<Element>();

        public CopyRuleSet(
            ModelsFactory modelsFactory, 
            RevitSelectionService revitSelectionService,
            ElementsSelectionService elementsSelectionService)
        {
            // Every dependency is stored before the filters are requested, and the rule collection
            // exists before CopyRules wraps it.
            _modelsFactory = modelsFactory;
            _revitSelectionService = revitSelectionService;
            _elementsSelectionService = elementsSelectionService;
            _copyRules = new ObservableCollection<BaseParameterCopyRule>();
            // The read-only wrapper is a live view over _copyRules, so every later Add, Remove or
            // Clear on the field reaches bound controls through this property.
            CopyRules = new ReadOnlyObservableCollection<BaseParameterCopyRule>(_copyRules);
            // Processed and additional elements each get their own factory request, so their
            // settings are saved and loaded under separate XML containers.
            ProcessedElementsApplyFilter = modelsFactory.Get<ElementApplyFilter>();
            AdditionalElementsApplyFilter = modelsFactory.Get<ElementApplyFilter>();
        }

        /// <summary>
        /// Правила копирования
        /// </summary>
        public ReadOnlyObservableCollection<BaseParameterCopyRule> CopyRules { get; }

        /// <summary>
        /// Область применения фильтра обрабатываемых элементов
        /// </summary>
        public ElementApplyFilter ProcessedElementsApplyFilter { get; private set; }
        
        /// <summary>
        /// Область применения правил к дополнительным элементам
        /// </summary>
        public ElementApplyFilter AdditionalElementsApplyFilter { get; private set; }

        /// <summary>
        /// Видима ли область применения фильтра правил к дополнительным элементам
        /// </summary>
        public bool IsVisibleAdditionalElementsApplyFilter { get; set; }
        
        /// <summary>
        /// Видимо ли управление выбором дополнительных элементов 
        /// </summary>
        public bool IsVisibleAdditionalElementsSelectionControls { get; set; }

        /// <summary>
        /// Выбранный тип правила копирования значений
        /// </summary>
        public CopyRuleType SelectedCopyRuleType
        {
            // Each observable setter in this class returns early when the value is unchanged, so
            // bindings receive PropertyChanged only for real changes.
            get => _selectedCopyRuleType;
            set
            {
                if (_selectedCopyRuleType == value)
                    return;
                _selectedCopyRuleType = value;
                OnPropertyChanged(nameof(SelectedCopyRuleType));
            }
        }

        /// <summary>
        /// Пытаться конвертировать значения при копировании между разными типами хранения
        /// </summary>
        public bool TryConvertBetweenStorageTypes
        {
            // Stored and saved to XML with the set; this class only keeps the flag and raises
            // change notifications for it.
            get => _tryConvertBetweenStorageTypes;
            set
            {
                if (_tryConvertBetweenStorageTypes == value)
                    return;
                _tryConvertBetweenStorageTypes = value;
                OnPropertyChanged(nameof(TryConvertBetweenStorageTypes));
            }
        }

        /// <summary>
        /// Перезаписывать существующие значения
        /// </summary>
        public bool OverwriteExistingValues
        {
            // Stored and saved to XML next to TryConvertBetweenStorageTypes; like that flag, its
            // value is restored only when the saved text parses as a bool.
            get => _overwriteExistingValues;
            set
            {
                if (_overwriteExistingValues == value)
                    return;
                _overwriteExistingValues = value;
                OnPropertyChanged(nameof(OverwriteExistingValues));
            }
        }

        /// <summary>
        /// A new RelayCommand is built each time the getter is read; the rule type comes from
        /// SelectedCopyRuleType, and a value outside the three handled cases throws
        /// ArgumentOutOfRangeException from inside the command.
        /// </summary>
        public ICommand AddRuleCommand => new RelayCommand(() =>
        {
            switch (SelectedCopyRuleType)
            {
                case CopyRuleType.Single:
                    AddRule(_modelsFactory.Get<ParameterCopyRule>());
                    break;
                case CopyRuleType.Composite:
                    AddRule(_modelsFactory.Get<CompositeParameterCopyRule>());
                    break;
                case CopyRuleType.CompositeArithmetic:
                    AddRule(_modelsFactory.Get<ArithmeticParameterCopyRule>());
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(SelectedCopyRuleType), SelectedCopyRuleType, null);
            }
        });

        /// <summary>
        /// Sets the parent before adding, so collection observers already see the rule linked to
        /// this set; a composite or arithmetic rule that arrives with no source parameter patterns
        /// gets a first one, so a new rule of those kinds starts with one entry, while a single
        /// rule is added as is.
        /// </summary>
        public void AddRule(BaseParameterCopyRule parameterCopyRule)
        {
            parameterCopyRule.ParentRuleSet = this;
            _copyRules.Add(parameterCopyRule);

            // The pattern checks run in order, so a rule matching CompositeParameterCopyRule takes
            // the first branch and is not tested against ArithmeticParameterCopyRule.
            if (parameterCopyRule is CompositeParameterCopyRule composite)
            {
                if (!composite.SourceParameterNamePatterns.Any())
                {
                    composite.AddFirstParameter();
                }
            }
            else if (parameterCopyRule is ArithmeticParameterCopyRule arithmetic)
            {
                if (!arithmetic.SourceParameterNamePatterns.Any())
                {
                    arithmetic.AddFirstParameter();
                }
            }
        }

        /// <summary>
        /// ObservableCollection.Remove returns false and changes nothing when the rule is not in
        /// the list; ParentRuleSet on the removed rule is left as it was.
        /// </summary>
        public void RemoveRule(BaseParameterCopyRule parameterCopyRule)
        {
            _copyRules.Remove(parameterCopyRule);
        }

        public void ClearRules()
        {
            _copyRules.Clear();
        }

        /// <summary>
        /// Layout written here: root CopyRuleSet, each apply filter inside a container named after
        /// its property, the four options as text elements, then a CopyRules element holding one
        /// child per rule; SetFromXElement reads back exactly these names.
        /// </summary>
        public XElement GetAsXElement()
        {
            var xResult = new XElement("CopyRuleSet");
            var proceeded = new XElement("ProcessedElementsApplyFilter");
            proceeded.Add(ProcessedElementsApplyFilter.GetAsXElement());
            xResult.Add(proceeded);
            var additional = new XElement("AdditionalElementsApplyFilter");
            additional.Add(AdditionalElementsApplyFilter.GetAsXElement());
            xResult.Add(additional);
            // bool.ToString writes "True" or "False", which bool.TryParse accepts on load; enum
            // values are written by their names.
            xResult.SetElementValue("TryConvertBetweenStorageTypes", TryConvertBetweenStorageTypes.ToString());
            xResult.SetElementValue("OverwriteExistingValues", OverwriteExistingValues.ToString());
            xResult.SetElementValue("ProcessedElementsSelectionVariant", ProcessedElementsSelectionVariant.ToString());
            xResult.SetElementValue("AdditionalElementsSelectionVariant", AdditionalElementsSelectionVariant.ToString());
            var xRules = new XElement("CopyRules");
            // Rules are written in collection order, and loading appends them in document order,
            // so the order survives a save and load.
            foreach (var rule in CopyRules)
            {
                xRules.Add(rule.GetAsXElement());
            }

            xResult.Add(xRules);
            return xResult;
        }

        /// <summary>
        /// Each setting is applied only when its element exists and parses; otherwise the current
        /// value stays. For example, an OverwriteExistingValues element holding "yes" fails
        /// bool.TryParse and leaves the flag unchanged.
        /// </summary>
        public void SetFromXElement(XElement xElement)
        {
            var proceeded = xElement.Element("ProcessedElementsApplyFilter");
            // The property pattern checks both that the container exists and that it has children;
            // only its first child element is passed to the filter.
            if (proceeded is { HasElements: true })
                ProcessedElementsApplyFilter.SetFromXElement(proceeded.Elements().First());

            var additional = xElement.Element("AdditionalElementsApplyFilter");
            if (additional is { HasElements: true })
                AdditionalElementsApplyFilter.SetFromXElement(additional.Elements().First());
            
            var xConvert = xElement.Element("TryConvertBetweenStorageTypes");
            if (xConvert != null && bool.TryParse(xConvert.Value, out var convert))
                TryConvertBetweenStorageTypes = convert;
            var xOverwrite = xElement.Element("OverwriteExistingValues");
            if (xOverwrite != null && bool.TryParse(xOverwrite.Value, out var overwrite))
                OverwriteExistingValues = overwrite;

            var xPrSelectionVariant = xElement.Element("ProcessedElementsSelectionVariant");
            // Enum.TryParse matches the enum names written by GetAsXElement; on failure the
            // selection variant keeps its current value.
            if (xPrSelectionVariant != null && Enum.TryParse(xPrSelectionVariant.Value, out SelectionVariant pVariant))
                ProcessedElementsSelectionVariant = pVariant;
            var xAdSelectionVariant = xElement.Element("AdditionalElementsSelectionVariant");
            if (xAdSelectionVariant != null && Enum.TryParse(xAdSelectionVariant.Value, out SelectionVariant aVariant))
                AdditionalElementsSelectionVariant = aVariant;

            // Rules are cleared before checking for the CopyRules element, so a document without
            // that element loads with zero rules rather than keeping the old ones.
            ClearRules();
            var xRules = xElement.Element("CopyRules");
            if (xRules != null)
            {
                // Child elements with any other name are skipped. Loaded rules bypass AddRule, so
                // AddFirstParameter is not called and each rule keeps exactly the patterns its XML
                // gives it.
                foreach (var ruleElement in xRules.Elements())
                {
                    // Matching uses LocalName, so an XML namespace on the rule element does not
                    // stop it from being recognized.
                    if (ruleElement.Name.LocalName == "ParameterCopyRule")
                    {
                        var rule = _modelsFactory.Get<ParameterCopyRule>();
                        // The parent is assigned before SetFromXElement so the rule can already
                        // reach this set while reading its own data; the rule is added to the
                        // collection only after it is fully read.
                        rule.ParentRuleSet = this;
                        rule.SetFromXElement(ruleElement);
                        _copyRules.Add(rule);
                    }
                    else if (ruleElement.Name.LocalName == "CompositeParameterCopyRule")
                    {
                        var rule = _modelsFactory.Get<CompositeParameterCopyRule>();
                        rule.ParentRuleSet = this;
                        rule.SetFromXElement(ruleElement);
                        _copyRules.Add(rule);
                    }
                    else if (ruleElement.Name.LocalName == "ArithmeticParameterCopyRule")
                    {
                        var rule = _modelsFactory.Get<ArithmeticParameterCopyRule>();
                        rule.ParentRuleSet = this;
                        rule.SetFromXElement(ruleElement);
                        _copyRules.Add(rule);
                    }
                }
            }
        }

        /// <summary>
        /// Выбирать только семейства
        /// </summary>
        public bool SelectOnlyFamilyInstances { get; set; }
        
        /// <summary>
        /// Выбирать только вложенные группы
        /// </summary>
        public bool SelectOnlyGroupInstances { get; set; }

        /// <summary>
        /// Вариант выбора обрабатываемых элементов
        /// </summary>
        public SelectionVariant ProcessedElementsSelectionVariant
        {
            // Decides in SelectProcessedElementsCommand whether the dialog is hidden during
            // selection, and is saved to XML by name.
            get => _processedElementsSelectionVariant;
            set
            {
                if (_processedElementsSelectionVariant == value)
                    return;
                _processedElementsSelectionVariant = value;
                OnPropertyChanged(nameof(ProcessedElementsSelectionVariant));
            }
        }

        /// <summary>
        /// Вариант выбора дополнительных элементов
        /// </summary>
        public SelectionVariant AdditionalElementsSelectionVariant
        {
            // Same role as ProcessedElementsSelectionVariant, but for
            // SelectAdditionalElementsCommand and the AdditionalElementsSelectionVariant XML
            // element.
            get => _additionalElementsSelectionVariant;
            set
            {
                if (_additionalElementsSelectionVariant == value)
                    return;
                _additionalElementsSelectionVariant = value;
                OnPropertyChanged(nameof(AdditionalElementsSelectionVariant));
            }
        }
        
        /// <summary>
        /// Only the Picked and PickedNoFilter variants hide the dialog so the user can pick in the
        /// model; other variants run with the dialog visible. If GetElements throws,
        /// ProcessedElements keeps its previous list and the error is shown.
        /// </summary>
        public ICommand SelectProcessedElementsCommand => new RelayCommand<IHideableDialog>(dialog =>
        {
            try
            {
                if (ProcessedElementsSelectionVariant is SelectionVariant.Picked or SelectionVariant.PickedNoFilter)
                    dialog.Hide();

                // ToList turns the returned sequence into a list at once, so the elements are
                // fetched here and not later when ProcessedElements is read.
                ProcessedElements = _elementsSelectionService.GetElements(
                        ProcessedElementsSelectionVariant, 
                        ProcessedElementsApplyFilter,
                        SelectOnlyFamilyInstances,
                        SelectOnlyGroupInstances)
                    .ToList();
                // ProcessedElements is an auto-property with a private setter, so bindings are
                // told about the new list only by this explicit notification.
                OnPropertyChanged(nameof(ProcessedElements));
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // The same variant test as before decides the reshow, so the dialog is shown again
                // only if this command hid it, even when selection failed.
                if (ProcessedElementsSelectionVariant is SelectionVariant.Picked or SelectionVariant.PickedNoFilter)
                    dialog.ShowDialog();
            }
        });

        /// <summary>
        /// Mirrors SelectProcessedElementsCommand for the additional elements, using
        /// AdditionalElementsSelectionVariant and AdditionalElementsApplyFilter with the same two
        /// instance-only flags.
        /// </summary>
        public ICommand SelectAdditionalElementsCommand => new RelayCommand<IHideableDialog>(dialog =>
        {
            try
            {
                switch (AdditionalElementsSelectionVariant)
                {
                    case SelectionVariant.Picked:
                    case SelectionVariant.PickedNoFilter:
                        dialog.Hide();
                        break;
                }

                AdditionalElements = _elementsSelectionService.GetElements(
                        AdditionalElementsSelectionVariant,
                        AdditionalElementsApplyFilter,
                        SelectOnlyFamilyInstances,
                        SelectOnlyGroupInstances)
                    .ToList();
                // Explicit notification for the same reason as ProcessedElements: the property has
                // no observable setter.
                OnPropertyChanged(nameof(AdditionalElements));
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // The reshow test lists the same two variants as the switch above, so hiding and
                // showing stay paired.
                if (AdditionalElementsSelectionVariant is SelectionVariant.PickedNoFilter 
                    or SelectionVariant.Picked)
                    dialog.ShowDialog();
            }
        });

        /// <summary>
        /// Образец элемента-источника
        /// </summary>
        public RevitElementWrapper SampleSourceElement
        {
            get => _sampleSourceElement;
            set
            {
                // The equality check compares wrapper references, so picking again can produce a
                // new wrapper and still raise the notifications.
                if (_sampleSourceElement == value)
                    return;
                _sampleSourceElement = value;
                OnPropertyChanged(nameof(SampleSourceElement));
                // CanSelectParametersNamesFromSampleSourceElement has no setter or field of its
                // own, so this notification is what refreshes it.
                OnPropertyChanged(nameof(CanSelectParametersNamesFromSampleSourceElement));
            }
        }

        /// <summary>
        /// Можно ли выбирать элемент-источник в активном документе
        /// </summary>
        public bool CanPickSampleSourceElement
        {
            // Only stored and reported to bindings here; nothing in this class reads it.
            get => _canPickSampleSourceElement;
            set
            {
                if (_canPickSampleSourceElement == value)
                    return;
                _canPickSampleSourceElement = value;
                OnPropertyChanged(nameof(CanPickSampleSourceElement));
            }
        }

        /// <summary>
        /// Можно ли выбирать элемент-источник в связанных моделях
        /// </summary>
        public bool CanPickSampleSourceElementFromLink
        {
            // Only stored and reported to bindings here, like CanPickSampleSourceElement.
            get => _canPickSampleSourceElementFromLink;
            set
            {
                if (_canPickSampleSourceElementFromLink == value)
                    return;
                _canPickSampleSourceElementFromLink = value;
                OnPropertyChanged(nameof(CanPickSampleSourceElementFromLink));
            }
        }

        /// <summary>
        /// Доступна ли кнопка "Скопировать имена параметров из элемента-источника"
        /// </summary>
        public bool CanSelectParametersNamesFromSampleSourceElement => SampleSourceElement != null;

        /// <summary>
        /// Образец элемента-приемника
        /// </summary>
        public RevitElementWrapper SampleTargetElement
        {
            get => _sampleTargetElement;
            set
            {
                if (_sampleTargetElement == value)
                    return;
                _sampleTargetElement = value;
                OnPropertyChanged(nameof(SampleTargetElement));
                // Keeps the computed CanSelectParametersNamesFromSampleTargetElement in step with
                // the target element, as the source setter does for its flag.
                OnPropertyChanged(nameof(CanSelectParametersNamesFromSampleTargetElement));
            }
        }

        /// <summary>
        /// Можно ли выбирать элемент-приемник в активном документе
        /// </summary>
        public bool CanPickSampleTargetElement
        {
            get => _canPickSampleTargetElement;
            set
            {
                if (_canPickSampleTargetElement == value)
                    return;
                _canPickSampleTargetElement = value;
                OnPropertyChanged(nameof(CanPickSampleTargetElement));
            }
        }

        /// <summary>
        /// Доступна ли кнопка "Скопировать имена параметров из элемента-приемника"
        /// </summary>    
        public bool CanSelectParametersNamesFromSampleTargetElement => SampleTargetElement != null;

        /// <summary>
        /// Указывает, что при выборе элемента-источника нужно переносить его в поле приемника 
        /// </summary>
        public bool SetSampleSourceElementToSampleTargetElement { get; set; }

        /// <summary>
        /// Ширина колонки с элементом-приемника
        /// </summary>
        public GridLength SampleTargetElementColumnWidth
        {
            // GridLength equality compares both the value and the unit type, so 1 Star and 1 Pixel
            // count as different widths.
            get => _sampleTargetElementColumnWidth;
            set
            {
                if (_sampleTargetElementColumnWidth == value)
                    return;
                _sampleTargetElementColumnWidth = value;
                OnPropertyChanged(nameof(SampleTargetElementColumnWidth));
            }
        }

        /// <summary>
        /// Defaults to one star share of the remaining grid width; assigned when the object is
        /// created, before the constructor body runs.
        /// </summary>
        private GridLength _sampleTargetElementColumnWidth = new GridLength(1, GridUnitType.Star);

        /// <summary>
        /// The dialog is always hidden and always shown again. If PickElement throws,
        /// SampleSourceElement is unchanged and nothing is copied to the target. When
        /// SetSampleSourceElementToSampleTargetElement is true, the target receives the same
        /// wrapper, which also raises its notifications.
        /// </summary>
        public ICommand PickSampleSourceElementCommand => new RelayCommand<IHideableDialog>(dialog =>
        {
            try
            {
                dialog.Hide();
                // SelectOnlyFamilyInstances is passed through, so the same flag that limits the
                // processed and additional element selection also limits the sample pick.
                SampleSourceElement = _revitSelectionService.PickElement(SelectOnlyFamilyInstances);
                if (SetSampleSourceElementToSampleTargetElement)
                    SampleTargetElement = SampleSourceElement;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                dialog.ShowDialog();
            }
        });

        /// <summary>
        /// Same flow as PickSampleSourceElementCommand, except the element is picked from a linked
        /// model through PickLinkElement.
        /// </summary>
        public ICommand PickSampleSourceElementFromLinkCommand => new RelayCommand<IHideableDialog>(dialog =>
        {
            try
            {
                dialog.Hide();

                SampleSourceElement = _revitSelectionService.PickLinkElement(SelectOnlyFamilyInstances);
                if (SetSampleSourceElementToSampleTargetElement)
                    SampleTargetElement = SampleSourceElement;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                dialog.ShowDialog();
            }
        });

        /// <summary>
        /// Picks only the target sample; the source sample and the copy-to-target flag are not
        /// involved.
        /// </summary>
        public ICommand PickSampleTargetElementCommand => new RelayCommand<IHideableDialog>(dialog =>
        {
            try
            {
                dialog.Hide();

                SampleTargetElement = _revitSelectionService.PickElement(SelectOnlyFamilyInstances);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // Runs after both success and failure, so the hidden dialog is shown again even if
                // the pick was cancelled or threw.
                dialog.ShowDialog();
            }
        });

        /// <summary>
        /// Заголовок для образца элемента-источника
        /// </summary>
        public string SampleSourceElementHeader { get; set; }

        /// <summary>
        /// Подсказка для образца элемента-источника
        /// </summary>
        public string SampleSourceElementToolTip { get; set; }

        /// <summary>
        /// Заголовок для образца элемента-приемника
        /// </summary>
        public string SampleTargetElementHeader { get; set; }

        /// <summary>
        /// Подсказка для образца элемента-приемника
        /// </summary>
        public string SampleTargetElementToolTip { get; set; }

        /// <summary>
        /// Заголовок кнопки-переключателя режима обрабатываемых элементов
        /// </summary>
        public string ProcessedElementsHeader { get; set; }

        /// <summary>
        /// Подсказка для кнопки-переключения режима обрабатываемых элементов
        /// </summary>
        public string ProcessedElementsToolTip { get; set; }
        
        /// <summary>
        /// Заголовок кнопки-переключателя режима дополнительных элементов
        /// </summary>
        public string AdditionalElementsHeader { get; set; }

        /// <summary>
        /// Подсказка для кнопки-переключения режима дополнительных элементов
        /// </summary>
        public string AdditionalElementsToolTip { get; set; }
    }
}
