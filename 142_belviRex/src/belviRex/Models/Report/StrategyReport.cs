/*
 * Collects the rule reports and timing of one strategy run for display as a tree item.
 * GetRuleReport finds or creates the report for a rule, and the element counts are derived on
 * every read from the events of all expression reports. The timer runs from construction and
 * accumulates across StartTimer/StopTimer pairs, with ExecutionTime set only by StopTimer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using belviRex.Services;

namespace belviRex.Models.Report
{
    internal class StrategyReport : BaseTreeItem
    {
        private readonly Strategy _strategy;
        
        private readonly Stopwatch _timer;
        private readonly IList<RuleReport> _ruleReports;

        public StrategyReport(Strategy strategy)
        {
            _strategy = strategy;
            
            _timer = Stopwatch.StartNew();
            _ruleReports = new List<RuleReport>();
            // The read-only view wraps the same list, so rule reports added later appear in
            // RuleReports.
            RuleReports = new ReadOnlyCollection<RuleReport>(_ruleReports);
        }

        public ReadOnlyCollection<RuleReport> RuleReports { get; }
        
        public int ProcessedRuleReports => 
            RuleReports.Count(rr => !rr.IsVisibleNoProcessedReasonMessage);
        
        /// <summary>
        /// Counts distinct element ids over all events of all rules. The typed counts below
        /// deduplicate only within their own event type, so an element with both a success and a
        /// failed event adds to both, and the three need not sum to this total.
        /// </summary>
        public int ProcessedElementsCount => 
            RuleReports
                .SelectMany(r => r.ExpressionReports.SelectMany(e => e.Events.SelectMany(v => v.ElementIds)))
                .Distinct()
                .Count();
        public int SuccessProcessedElementsCount =>
            RuleReports
                .SelectMany(r => r.ExpressionReports.SelectMany(e => e.Events.Where(v => v.EventType == EventType.Success)
                    .SelectMany(v => v.ElementIds)))
                .Distinct()
                .Count();
        
        public int SkippedProcessedElementsCount => 
            RuleReports
                .SelectMany(r => r.ExpressionReports.SelectMany(e => e.Events.Where(v => v.EventType == EventType.Skipped)
                    .SelectMany(v => v.ElementIds)))
                .Distinct()
                .Count();
        
        public int FailedProcessedElementsCount => 
            RuleReports
                .SelectMany(r => r.ExpressionReports.SelectMany(e => e.Events.Where(v => v.EventType == EventType.Failed)
                    .SelectMany(v => v.ElementIds)))
                .Distinct()
                .Count();
        
        public TimeSpan ExecutionTime { get; private set; }
        public string DisplayName => _strategy.GetDisplayName();
        
        public string NoElementsProcessedMessage => 
            Utils.GetWithFirstLetterUpper(Language.GetItem("msg7"));

        public bool IsVisibleRuleReports => RuleReports.Count > 0;
        
        public System.Windows.Media.SolidColorBrush Color
        {
            get
            {
                // A missing brush name or "Standard" means no highlight.
                if (string.IsNullOrEmpty(_strategy.BrushName) || _strategy.BrushName == "Standard")
                    return System.Windows.Media.Brushes.Transparent;
                
                try
                {
                    // Any exception from the resource lookup or the cast is swallowed and gives
                    // Transparent.
                    return (System.Windows.Media.SolidColorBrush)Command.MainWindow.Resources[_strategy.BrushName];
                }
                catch
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
            }
        }
        
        public RuleReport GetRuleReport(Rule rule)
        {
            // A report already present for this rule has its StartTimer called instead of a new
            // report being made, so repeated runs of one rule share one report.
            var ruleReport = _ruleReports.FirstOrDefault(r => r.Match(rule));
            if (ruleReport is null)
            {
                ruleReport = new RuleReport(rule);
                _ruleReports.Add(ruleReport);
            }
            else
            {
                ruleReport.StartTimer();
            }

            return ruleReport;
        }

        public void StartTimer()
        {
            _timer.Start();
        }

        public void StopTimer()
        {
            _timer.Stop();
            // Stopwatch.Start resumes without resetting, so ExecutionTime is the total of all
            // running spans since construction.
            ExecutionTime = _timer.Elapsed;
        }

        public override void ExpandAll()
        {
            // Sets each rule report's own expanded flag before recursing into its children.
            foreach (var reportRuleReport in RuleReports)
            {
                reportRuleReport.IsExpanded = true;
                reportRuleReport.ExpandAll();
            }
        }

        public override void CollapseAll()
        {
            foreach (var reportRuleReport in RuleReports)
            {
                reportRuleReport.IsExpanded = false;
                reportRuleReport.CollapseAll();
            }
        }

        public bool Match(Strategy strategy)
        {
            return _strategy == strategy;
        }
    }
}
