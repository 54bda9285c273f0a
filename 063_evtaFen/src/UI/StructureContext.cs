/*
 * Lists the host-object element types of the active Revit document that have a layered compound
 * structure, and writes the edited results back to them. LoadTypes counts instances per type,
 * wraps each type, and fills the shared Materials map with material names. It also adds the
 * wrappers and the category list to the base context. Wrapper property changes re-raise the
 * dependent counters and rebuild that wrapper's data. AcceptCommand closes the window and writes
 * parameters and, optionally, material names for every type marked Update in one transaction. It
 * then reports each written type.
 */
using System.Collections.Generic;
using System.Linq;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using evtaFen.Model;
using Autodesk.Revit.DB;

namespace evtaFen.UI
{
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;

    /// <inheritdoc />
    public class StructureContext : BaseContext
    {
        /// <inheritdoc />
        public StructureContext(StructureWindow window) : base(window)
        {
        }

        /// <inheritdoc />
        public int TypesChangedCount => Types.OfType<TypeStructureWrapper>().Count(t => t.ResultParameterValue != t.NewResultParameterValue && !t.Update);

        /// <summary>
        /// Команда применения настроек
        /// </summary>
        public ICommand AcceptCommand
        {
            // A new command is created on each read of the property. It can run only while
            // TypesWillBeUpdateCount is above zero.
            get => new RelayCommand<StructureWindow>(
                    win => SafeExecute.Execute(
                        () =>
                        {
                            // The window is closed before any writes happen, so the outcome is
                            // shown afterwards through the result service.
                            win.Close();
                            var resultService = new ResultService();
                            // Only wrappers with Update set are written. A type whose result
                            // differs but is not marked is left untouched.
                            var typesToUpdate = Types.OfType<TypeStructureWrapper>().Where(t => t.Update).ToList();
                            if (typesToUpdate.Any())
                            {
                                // This document is used only to resolve layer material ids into
                                // Material elements further down.
                                var doc = typesToUpdate.First().ElementType.Document;

                                // All parameter and material writes for every selected type go
                                // into this single transaction, so they are committed together.
                                using (var t = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document, Language.GetPluginLocalName(new ModPlusConnector())))
                                {
                                    t.Start();

                                    foreach (var type in typesToUpdate)
                                    {
                                        // The parameters are listed once per type and matched by
                                        // stored id. When no parameter matches, the lookup yields
                                        // null and the ?. skips that write.
                                        var parameters = type.ElementType.Parameters.OfType<Parameter>().ToList();
                                        var existTemplateParameter = parameters.FirstOrDefault(p => p.Id == type.TemplateParameterId);
                                        existTemplateParameter?.Set(type.TemplateParameterValue);

                                        var existWidthParameter = parameters.FirstOrDefault(p => p.Id == type.VariableWidthParameterId);
                                        existWidthParameter?.Set(type.VariableWidthParameterValue);

                                        var existResultParameter = parameters.FirstOrDefault(p => p.Id == type.ResultParameterId);
                                        existResultParameter?.Set(type.NewResultParameterValue);

                                        var existReverseResultParameter = parameters.FirstOrDefault(p => p.Id == type.ReverseResultParameterId);
                                        // Example: "A⏎B⏎C" splits on the '\r' and '\n' characters
                                        // into [A, B, C] and is written back as "C⏎B⏎A".
                                        // RemoveEmptyEntries also drops blank lines, so these do
                                        // not survive into the reversed value.
                                        var reverseValue = type.NewResultParameterValue
                                            .Split(System.Environment.NewLine.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries)
                                            .ToList();
                                        reverseValue.Reverse();
                                        existReverseResultParameter?.Set(string.Join(System.Environment.NewLine, reverseValue));

                                        // Adds one success entry per written type, identified by
                                        // the type's element id.
                                        resultService.Add(
                                            string.Format(Language.GetItem("msg6")),
                                            type.ElementType.Id.ToString(),
                                            ResultItemType.Successfully);

                                        // Material names are written only when this setting is on.
                                        // They use the layer materials of each type being updated.
                                        if (Configuration.SettingsContext.TakeMaterialNameFromParameter)
                                        {
                                            foreach (var layer in type.Layers)
                                            {
                                                // A layer whose material id does not resolve to a
                                                // Material element is skipped.
                                                if (!(doc.GetElement(layer.MaterialId) is Material material))
                                                    continue;

                                                var parameter = material.LookupParameter(Configuration.SettingsContext.MaterialNameParameter);
                                                if (parameter == null)
                                                    continue;

                                                // The value to write comes from the shared Materials
                                                // map built in LoadTypes. A material missing from it
                                                // is skipped.
                                                if (!Materials.TryGetValue(layer.MaterialId, out var setValue))
                                                    continue;

                                                // The parameter is set only when the name read
                                                // through the settings differs from the stored
                                                // value.
                                                var existValue = Configuration.SettingsContext.GetMaterialNameFromParameter(material);
                                                if (existValue != setValue)
                                                    parameter.Set(setValue);
                                            }
                                        }
                                    }

                                    // If an exception leaves the using block before this line, the
                                    // transaction is disposed uncommitted and Revit discards its
                                    // changes.
                                    t.Commit();
                                }

                                // The report is shown only when at least one type was written.
                                resultService.Show(ModPlus.GetRevitWindowHandle());
                            }
                        }),
                    _ => TypesWillBeUpdateCount > 0);
        }

        /// <inheritdoc />
        protected override void LoadTypes()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var allCategories = new HashSet<string>();

            // Element types of class HostObjAttributes are gathered here, and each one without a
            // category is dropped. They are sorted by name with the ordinal comparer, so the list
            // order follows that comparison.
            var types = new FilteredElementCollector(doc)
                .WhereElementIsElementType()
                .OfClass(typeof(HostObjAttributes))
                .OfType<HostObjAttributes>()
                .Where(t => t.Category != null) // если категория не определена (ошибки в type) - пропускаем такие
                .OrderBy(t => t.Name, new OrdinalStringComparer())
                .ToList();

            // This id set gives quick membership checks while every instance in the document is
            // scanned below.
            var typesIds = new HashSet<ElementId>(types.Select(te => te.Id));
            var useCount = new Dictionary<ElementId, int>();

            var elements = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfType<Element>()
                .ToList();

            // Example: three placed elements of type T give useCount[T] = 3. Instances of types
            // outside the set are ignored.
            foreach (var element in elements)
            {
                var typeId = element.GetTypeId();
                if (!typesIds.Contains(typeId))
                    continue;

                if (useCount.ContainsKey(typeId))
                    useCount[typeId]++;
                else
                    useCount[typeId] = 1;
            }

            foreach (var type in types)
            {
                // Types without a compound structure, or with zero layers, are never added to the
                // list.
                var compoundStructure = type.GetCompoundStructure();
                if (compoundStructure == null || compoundStructure.LayerCount == 0)
                    continue;
                
                // A type with no placed instances gets a count of 0.
                var useCountValue = useCount.TryGetValue(type.Id, out var uc) ? uc : 0;
                var typeStructureWrapper = new TypeStructureWrapper(type, compoundStructure, useCountValue);
                typeStructureWrapper.ReadParameters(Configuration.SettingsContext, true, true, true);

                foreach (var layer in typeStructureWrapper.Layers)
                {
                    layer.PropertyChanged += LayerOnPropertyChanged;
                    // Materials is shared by all types. The first name seen for a material id is
                    // kept, and later layers with the same id do not overwrite it.
                    if (!Materials.ContainsKey(layer.MaterialId))
                    {
                        Materials[layer.MaterialId] = layer.MaterialName;
                    }
                }

                // Data is built only after this type's materials are in the map, because BuildData
                // receives that map.
                typeStructureWrapper.BuildData(Configuration.SettingsContext, Materials);
                
                typeStructureWrapper.PropertyChanged += TypeStructureWrapperOnPropertyChanged;
                AddType(typeStructureWrapper);
                // A category is collected only for types that were actually added, so empty
                // categories never appear.
                allCategories.Add(type.Category.Name);
            }

            // The All entry always comes first, followed by the categories in ordinal order.
            CategoryNames.Add(All);
            foreach (var keyValuePair in allCategories
                .OrderBy(c => c, new OrdinalStringComparer()))
            {
                CategoryNames.Add(keyValuePair);
            }

            // This runs once, after every type has been added.
            CalculateSameLayersCount();

            OnPropertyChanged("TypesCount");
            IsVisibleChangesTypes = true;
        }

        private void TypeStructureWrapperOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Toggling Update changes the update counter and the command's availability. It also
            // rebuilds the sender's data.
            if (e.PropertyName == nameof(TypeStructureWrapper.Update))
            {
                OnPropertyChanged("SettingsContext"); // Для обновления возможности нажатия кнопки AcceptButton
                OnPropertyChanged(nameof(TypesWillBeUpdateCount));
                ((TypeStructureWrapper)sender).BuildData(Configuration.SettingsContext, Materials);
            }
            else if (e.PropertyName is nameof(TypeStructureWrapper.TemplateParameterValue) or nameof(TypeStructureWrapper.VariableWidthParameterValue))
            {
                // Template or variable-width edits change the template counter and require the
                // sender's data to be rebuilt.
                OnPropertyChanged(nameof(TypesWithTemplateCount));
                ((TypeStructureWrapper)sender).BuildData(Configuration.SettingsContext, Materials);
            }
            else if (e.PropertyName == nameof(TypeStructureWrapper.Status))
            {
                // TypesChangedCount is computed on each read, so it has to be re-raised whenever a
                // Status changes.
                OnPropertyChanged(nameof(TypesChangedCount));
            }
        }

        /// <inheritdoc />
        protected override void RebuildTypeResults()
        {
            // Parameters are re-read with all three flags false, then each wrapper is rebuilt
            // against the shared Materials map.
            foreach (var type in Types.OfType<TypeStructureWrapper>())
            {
                type.ReadParameters(Configuration.SettingsContext, false, false, false);
                type.BuildData(Configuration.SettingsContext, Materials);
            }
        }

        /// <inheritdoc />
        protected override void RefreshList()
        {
            base.RefreshList();
            // The counter is re-raised after the base refresh because its value depends on the
            // current Types.
            OnPropertyChanged(nameof(TypesChangedCount));
        }

        /// <inheritdoc />
        protected override void ClearType()
        {
            base.ClearType();
            // After the base clear, the recomputed counter is re-raised so that bound views
            // update.
            OnPropertyChanged(nameof(TypesChangedCount));
        }
    }
}
