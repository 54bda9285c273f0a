/*
 * Shows or hides Revit ribbon tabs from a comma-separated id list kept in the user config, and
 * re-applies this when a view of another document becomes active. One lazily created instance
 * reads the on/off flag when it is built. Init must run before IsOn is set, because the setter
 * adds or removes the ViewActivated handler on the stored UIApplication. HideTabs walks the ribbon
 * tabs and sets each processable tab's visibility from the list that Load caches.
 */
namespace RenbeRia.Services.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.UI;
    using Autodesk.Windows;

    internal class HideTabsService
    {
        private static HideTabsService _instance;
        private UIApplication _uiApplication;
        /// <summary>
        /// Tab ids HideTabs never touches; CanProcessed matches them by exact id.
        /// </summary>
        private readonly string[] _ignore = { "ModPlus", "Modify", "Second_Modify", "InPlaceModelFamilyTab", "InPlaceMassFamilyTab", "InPlaceZoneFamilyTab", "FamilyEditorTab" };
        /// <summary>
        /// In a family document HideTabs skips these ids entirely, so whatever visibility they
        /// already have is kept.
        /// </summary>
        private readonly string[] _hideInFamilies = { "Architecture", "Structure", "Steel", "thePrecastTab", "Systems", "Insert", "Annotate", "Analyze", "MassingSite", "Collaborate", "View", "Manage" };
        /// <summary>
        /// Stays null until Load first reads the config; Save replaces it afterwards.
        /// </summary>
        private List<string> _toHide;
        private bool _isOn;
        /// <summary>
        /// Hash of the last document the view handler passed to HideTabs; -1 means none yet, so the
        /// first activation always runs.
        /// </summary>
        private int _currentDocHash = -1;

        private HideTabsService()
        {
            // A missing or unparsable config value leaves the feature off.
            _isOn = bool.TryParse(ModPlusAPI.UserConfigFile.GetValue("Revit", "HideTabs"), out var isOn) && isOn;
        }

        public static HideTabsService Instance => _instance ?? (_instance = new HideTabsService());

        public bool IsOn
        {
            get => _isOn;
            set
            {
                _isOn = value;
                ModPlusAPI.UserConfigFile.SetValue("Revit", "HideTabs", value.ToString(), true);
                // Relies on Init having stored _uiApplication; before that this line would
                // dereference null.
                if (value)
                    _uiApplication.ViewActivated += UiApplicationOnViewActivated;
                else
                    _uiApplication.ViewActivated -= UiApplicationOnViewActivated;
            }
        }

        public void Init(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            if (IsOn)
                _uiApplication.ViewActivated += UiApplicationOnViewActivated;
        }

        /// <summary>
        /// When IsOn is false every processable tab is made visible; when true, a tab is hidden
        /// exactly when its id is in the list. For example, with the list ["Analyze"], Analyze is
        /// hidden and the other tabs are shown. Any failure is swallowed unless throwException is
        /// set.
        /// </summary>
        public void HideTabs(Autodesk.Revit.DB.Document doc, bool throwException = false)
        {
            try
            {
                var toHide = Load().ToList();
                var ribbon = ComponentManager.Ribbon;
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    // A null doc is treated as a project, so no family skip applies.
                    if (doc != null && doc.IsFamilyDocument && _hideInFamilies.Contains(tab.Id))
                        continue;
                    if (CanProcessed(tab))
                        tab.IsVisible = !IsOn || !toHide.Contains(tab.Id);
                }
            }
            catch
            {
                if (throwException)
                    throw;
            }
        }

        public List<string> Load()
        {
            if (_toHide == null)
            {
                _toHide = new List<string>();
                var value = ModPlusAPI.UserConfigFile.GetValue("Revit", "TabsToHide");
                // Empty pieces are dropped, so "A,,B," yields A and B.
                foreach (var s in value.Split(','))
                {
                    if (!string.IsNullOrEmpty(s))
                        _toHide.Add(s);
                }
            }

            return _toHide;
        }

        public void Save(List<string> tabsToHide)
        {
            // Copies the list so later edits to the caller's list do not change the cache.
            _toHide = tabsToHide.ToList();
            ModPlusAPI.UserConfigFile.SetValue("Revit", "TabsToHide", string.Join(",", tabsToHide), true);
        }

        public bool CanProcessed(RibbonTab ribbonTab)
        {
            // Also rejects any id containing "family" in any letter case, which catches
            // family-editor tabs that are not in _ignore.
            return ribbonTab != null
                   && ribbonTab.Id != null
                   && !_ignore.Contains(ribbonTab.Id)
                   && !ribbonTab.Id.ToLower().Contains("family");
        }

        private void UiApplicationOnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            if (e.Document == null)
                return;
            var docHash = e.Document.GetHashCode();
            // Switching between views of the same document does not re-run HideTabs.
            if (_currentDocHash != docHash)
            {
                HideTabs(e.Document);
                _currentDocHash = docHash;
            }
        }
    }
}
