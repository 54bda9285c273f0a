/*
 * Lists every host object type with a non-empty compound structure, counts its placed instances
 * and lets the user mark types for update. LoadTypes builds one TypeVolumeWrapper per such type.
 * It also fills the shared Materials cache from the layers and builds the category filter list. It
 * subscribes to wrapper and layer changes so their built data and counters stay current. On
 * accept, one transaction writes each marked type's template parameter, the multiline result text
 * for its instances and the type itself, and optionally material names from the cache, collecting
 * every outcome in a ResultService shown at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using evtaFen.Model;
using evtaFen.Utils;

namespace evtaFen.UI
{
    public class VolumeContext : BaseContext
    {
        public VolumeContext(VolumeWindow window) : base(window)
        {
        }

        /// <summary>
        /// A new RelayCommand is built on every read of this property. It can execute only while
        /// TypesWillBeUpdateCount is above zero, and its whole body runs inside
        /// SafeExecute.Execute.
        /// </summary>
        public ICommand AcceptCommand =>
            new RelayCommand<VolumeWindow>(
                win => SafeExecute.Execute(
                    () =>
                    {
                        // The window closes before any model change. All outcomes are collected in
                        // resultService and shown once at the end, even when no type was marked.
                        win.Close();
                        var resultService = new ResultService();
                        // Only wrappers with Update set are processed; when there are none, no
                        // transaction is opened.
                        var typesForUpdate = Types.OfType<TypeVolumeWrapper>().Where(t => t.Update).ToList();
                        if (typesForUpdate.Any())
                        {
                            // This document is used below to resolve layer material ids into
                            // Material elements.
                            var doc = typesForUpdate.First().ElementType.Document;
                            using (var t = new Transaction(
                                ModPlus.UiApplication.ActiveUIDocument.Document,
                                Language.GetPluginLocalName(new ModPlusConnector().Name)))
                            {
                                // All writes for all marked types happen in this single
                                // transaction, committed once after the loop. If an exception
                                // escapes before Commit, disposing the uncommitted transaction
                                // rolls back every change.
                                t.Start();
                                foreach (var type in typesForUpdate)
                                {
                                    // The template parameter is looked up by id among the type's
                                    // parameters. If the type has none, nothing is written, and
                                    // processing goes straight on to CalculateVolume.
                                    var list = type.ElementType.Parameters.OfType<Parameter>().ToList();
                                    var instanceTemplateParameter = list.FirstOrDefault(p => p.Id == type.TemplateParameterId);
                                    instanceTemplateParameter?.Set(type.TemplateParameterValue);
                                    
                                    CalculateVolume(type, resultService);

                                    // A layer's material is skipped when the Material element, its
                                    // configured name parameter or a cached name is missing. It is
                                    // also skipped when the current value already equals the
                                    // cached name, so unchanged materials are not rewritten.
                                    if (Configuration.VolumeSettingsContext.TakeMaterialNameFromParameter)
                                    {
                                        foreach (LayerWrapper layer in type.Layers)
                                        {
                                            if (!(doc.GetElement(layer.MaterialId) is Material material))
                                                continue;

                                            var materialNameParameter = material.LookupParameter(
                                                Configuration.VolumeSettingsContext.MaterialNameParameter);
                                            if (materialNameParameter == null)
                                                continue;

                                            if (!Materials.TryGetValue(layer.MaterialId, out var cacheValue))
                                                continue;
                                            var existedValue = Configuration.VolumeSettingsContext.GetMaterialNameFromParameter(
                                                material);
                                            if (existedValue == cacheValue)
                                                continue;

                                            materialNameParameter.Set(cacheValue);
                                        }
                                    }
                                }

                                t.Commit();
                            }
                        }

                        resultService.Show(ModPlus.GetRevitWindowHandle());
                    }),
                _ => TypesWillBeUpdateCount > 0);

        /// <summary>
        /// Instances are counted before any wrapper is created, so each count is ready when needed.
        /// For example, three placed instances of one type give it a count of 3, and a type with
        /// none gets 0.
        /// </summary>
        protected override void LoadTypes()
        {
            Document doc = ModPlus.UiApplication.ActiveUIDocument.Document;

            var categoriesNames = new HashSet<string>();

            var typeCountDictionary = new Dictionary<ElementId, int>();
            foreach (Element element in new FilteredElementCollector(doc).WhereElementIsNotElementType().OfType<HostObject>())
            {
                var typeId = element.GetTypeId();
                if (typeCountDictionary.ContainsKey(typeId))
                    typeCountDictionary[typeId]++;
                else
                    typeCountDictionary[typeId] = 1;
            }

            // Only element types of class HostObjAttributes that have a category are kept, sorted
            // by name with OrdinalStringComparer.
            var hostObjTypes = new FilteredElementCollector(doc)
                .WhereElementIsElementType()
                .OfClass(typeof(HostObjAttributes))
                .OfType<HostObjAttributes>()
                .Where(t => t.Category != null)
                .OrderBy(t => t.Name, new OrdinalStringComparer())
                .ToList();
            foreach (HostObjAttributes hostObjType in hostObjTypes)
            {
                var cs = hostObjType.GetCompoundStructure();
                // Types without a compound structure or with zero layers get no wrapper, and their
                // categories are not added.
                if (cs == null || cs.LayerCount == 0)
                    continue;

                int count = typeCountDictionary.TryGetValue(hostObjType.Id, out var c) ? c : 0;
                var typeVolumeWrapper = new TypeVolumeWrapper(hostObjType, cs, count);
                // ReadParameters runs before BuildData here, as in RebuildTypeResults, but with
                // true as its second argument.
                typeVolumeWrapper.ReadParameters(Configuration.VolumeSettingsContext, true);

                foreach (LayerWrapper layer in typeVolumeWrapper.Layers)
                {
                    layer.PropertyChanged += LayerOnPropertyChanged;
                    // Each material id keeps the name from the first layer that uses it; later
                    // layers with the same id leave the entry unchanged. This same dictionary
                    // feeds every BuildData call and the material-name update on accept.
                    if (!Materials.ContainsKey(layer.MaterialId))
                        Materials[layer.MaterialId] = layer.MaterialName;
                }

                typeVolumeWrapper.BuildData(Configuration.VolumeSettingsContext, Materials);
                typeVolumeWrapper.PropertyChanged += TypeVolumeWrapperOnPropertyChanged;
                AddType(typeVolumeWrapper);

                // категории
                categoriesNames.Add(hostObjType.Category.Name);
            }

            // All always comes first. The HashSet drops duplicate category names and the rest
            // follow in ordinal order, so types in Walls, Floors and Walls again give All, Floors,
            // Walls.
            CategoryNames.Add(All);
            foreach (string name in categoriesNames.OrderBy(c => c, new OrdinalStringComparer()))
            {
                CategoryNames.Add(name);
            }

            // Only after every wrapper is added are the same-layer counts computed, TypesCount
            // announced to bindings and IsVisibleChangesTypes reset to false.
            CalculateSameLayersCount();
            OnPropertyChanged(nameof(TypesCount));
            IsVisibleChangesTypes = false;
        }

        /// <summary>
        /// Toggling Update refreshes TypesWillBeUpdateCount, which the accept command's can-execute
        /// check reads, and rebuilds that wrapper's data. A template value change refreshes
        /// TypesWithTemplateCount and also rebuilds. Other property names are ignored.
        /// </summary>
        private void TypeVolumeWrapperOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TypeVolumeWrapper.Update))
            {
                OnPropertyChanged(nameof(VolumeSettingsContext));
                OnPropertyChanged(nameof(TypesWillBeUpdateCount));
                ((TypeVolumeWrapper)sender).BuildData(Configuration.VolumeSettingsContext, Materials);
            }
            else if (e.PropertyName == nameof(TypeVolumeWrapper.TemplateParameterValue))
            {
                OnPropertyChanged(nameof(TypesWithTemplateCount));
                ((TypeVolumeWrapper)sender).BuildData(Configuration.VolumeSettingsContext, Materials);
            }
        }

        /// <summary>
        /// Rereads every wrapper's parameters and rebuilds its data from the current settings and
        /// the shared Materials cache.
        /// </summary>
        protected override void RebuildTypeResults()
        {
            foreach (var type in Types.OfType<TypeVolumeWrapper>())
            {
                type.ReadParameters(Configuration.VolumeSettingsContext, false);
                type.BuildData(Configuration.VolumeSettingsContext, Materials);
            }
        }
        
        /// <summary>
        /// Writes result text into every placed instance of the type, then into the type itself,
        /// adding one result entry per element. The type is written only when at least one instance
        /// exists.
        /// </summary>
        private void CalculateVolume(TypeVolumeWrapper typeVolumeWrapper, ResultService resultService)
        {
            // Every non-type element in the active document is scanned and kept when its type id
            // matches the wrapper's type.
            var elements = new FilteredElementCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .Where(e => e.GetTypeId() == typeVolumeWrapper.ElementType.Id)
                .ToList();
            // With no instances, a single error keyed by the type id is logged and the type
            // parameter is left untouched.
            if (elements.Count == 0)
            {
                resultService.Add(
                    string.Format(Language.GetItem("msg4")),
                    typeVolumeWrapper.ElementType.Id.ToString(),
                    ResultItemType.Error);
            }
            else
            {
                foreach (Element e in elements)
                {
                    // Each instance has its own try block, so a failure on one element is logged
                    // with its id and the others are still processed.
                    try
                    {
                        // The first parameter whose name equals the configured instance parameter
                        // name and which is multiline is used.
                        var instanceParameter = e.Parameters.OfType<Parameter>().FirstOrDefault(
                            p => p.Definition.Name == Configuration.VolumeSettingsContext.ResultInstanceParameter &&
                                 p.IsMultiline());
                        if (instanceParameter == null)
                        {
                            resultService.Add(
                                string.Format(
                                    Language.GetItem("msg1"),
                                    Configuration.VolumeSettingsContext.ResultInstanceParameter),
                                e.Id.ToString(),
                                ResultItemType.Error);
                            continue;
                        }

                        // BuildData is rerun with this element passed in, and its ResultExample is
                        // then written to the element.
                        typeVolumeWrapper.BuildData(Configuration.VolumeSettingsContext, Materials, e);
                        instanceParameter.Set(typeVolumeWrapper.ResultExample);
                        resultService.Add(
                            string.Format(
                                Language.GetItem("msg3"),
                                Configuration.VolumeSettingsContext.ResultInstanceParameter,
                                typeVolumeWrapper.Name),
                            e.Id.ToString(),
                            ResultItemType.SuccessfulReplace);
                    }
                    catch (Exception exception)
                    {
                        resultService.Add(exception.Message, e.Id.ToString(), ResultItemType.Error);
                    }
                }

                var type = ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(typeVolumeWrapper.ElementType.Id);
                try
                {
                    // The type parameter follows the same name-and-multiline rule using the
                    // configured type parameter name. If none matches, an error is logged instead
                    // of thrown.
                    var typeParameter = type.Parameters.OfType<Parameter>().FirstOrDefault(
                        p => p.Definition.Name == Configuration.VolumeSettingsContext.ResultTypeParameter && p.IsMultiline());
                    if (typeParameter == null)
                    {
                        resultService.Add(
                            string.Format(
                                Language.GetItem("msg7"),
                                Configuration.VolumeSettingsContext.ResultTypeParameter),
                            type.Id.ToString(),
                            ResultItemType.Error);
                    }
                    else
                    {
                        // This last BuildData call leaves the wrapper's data built for the type
                        // element.
                        typeVolumeWrapper.BuildData(Configuration.VolumeSettingsContext, Materials, type);
                        typeParameter.Set(typeVolumeWrapper.ResultExample);
                        resultService.Add(
                            string.Format(
                                Language.GetItem("msg5"),
                                Configuration.VolumeSettingsContext.ResultTypeParameter),
                            type.Id.ToString(),
                            ResultItemType.SuccessfulReplace);
                    }
                }
                catch (Exception exc)
                {
                    // Any exception while finding or setting the type parameter is logged against
                    // the type id, so the remaining marked types still run.
                    resultService.Add(exc.Message, type.Id.ToString(), ResultItemType.Error);
                }
            }
        }
    }
}
