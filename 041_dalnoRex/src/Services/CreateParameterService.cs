/*
 * Creates Revit project parameters and family parameters, and updates existing project parameters,
 * logging each family outcome to a ResultService. Project parameters are bound to categories
 * through the active document's ParameterBindings inside named transactions. An update re-inserts
 * the binding and writes back the element values saved beforehand. Family parameters go through
 * CreateFamiliyParameter first, whose returned info then feeds SetFamilyParameterValue and
 * SetFamilyParameterFormula. Definitions made outside a shared file are created after the
 * application's shared parameter file path is switched, and that path is restored in a finally
 * block.
 */
namespace dalnoRex.Services
{
    using System;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using Extensions;
    using Helpers;
    using RenbeRia;
    using RenbeRia.Models;
    using Models;
    using Models.ParameterModels.Create;
    using Models.ParameterModels.Editor;
    using ModPlusAPI;
    using ModPlusAPI.Services;

    /// <summary>
    /// Service for create revit parameter.
    /// </summary>
    public class CreateParameterService
    {
        /// <summary>
        /// Creates or update project parameter.
        /// </summary>
        /// <param name="parameter">Parameter to create or update.</param>
        /// <returns>The result of creation.</returns>
        public CreateParameterResult CreateOrUpdateProjectParameter(CreateProjectParameter parameter)
        {
            // Everything works on the active document. An existing parameter is handled in one
            // transaction and the method returns; a new one is created and may then get a default
            // value in a second transaction.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            Definition definition;
            // The update path never applies DefaultValue, even when one is given.
            if (parameter.ExistInModel)
            {
                using (Transaction t = new Transaction(
                    doc,
                    $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("t48")}"))
                {
                    t.Start();

                    // Maps true to Updated and false to UpdateSkipped.
                    var result =
                        this.UpdateProjectParameter(parameter, doc) ? CreateParameterResult.Updated : CreateParameterResult.UpdateSkipped;

                    t.Commit();
                    return result;
                }
            }

            // Creation is committed on its own before any default value is written, so an
            // exception from the default-value pass disposes only that later transaction and
            // leaves the new binding in place.
            using (Transaction t = new Transaction(
                doc,
                $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("t49")}"))
            {
                t.Start();

                definition = this.CreateProjectParameter(parameter, doc);

                t.Commit();
            }

            // A null or empty DefaultValue skips the third transaction, and the result is still
            // Created.
            if (!string.IsNullOrEmpty(parameter.DefaultValue))
            {
                using (Transaction t =
                    new Transaction(
                        doc,
                        $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("t50")}"))
                {
                    t.Start();

                    this.SetDefaultValue(definition, parameter, doc);

                    t.Commit();
                }
            }

            return CreateParameterResult.Created;
        }

        /// <summary>
        /// Create family parameter.
        /// </summary>
        /// <param name="family"><see cref="FamilyWrapper"/>.</param>
        /// <param name="parameter"><see cref="CreateFamilyParameter"/>.</param>
        /// <param name="familyManagerService"><see cref="Services.FamilyManagerService"/>.</param>
        /// <param name="resultService"><see cref="ResultService"/>.</param>
        /// <returns><see cref="CreatedFamilyParameterInfo"/>.</returns>
        public CreatedFamilyParameterInfo CreateFamiliyParameter(
            FamilyWrapper family,
            CreateFamilyParameter parameter,
            FamilyManagerService familyManagerService,
            ResultService resultService)
        {
            // Matches by exact, case-sensitive name, and the first match wins if several
            // parameters share a name.
            var parameterInFamily = familyManagerService
                .GetFamilyParameters()
                .FirstOrDefault(p => p.Name == parameter.Name);
            if (parameterInFamily != null)
            {
                // An existing parameter is passed on only when the global ExistParameterAction
                // allows it. UpdateFormula needs a non-empty formula, SetValue needs a non-empty
                // value, and UpdateFormulaOrSetValue always passes. For example, SetValue with an
                // empty Value falls through to the info message and the method returns null.
                if ((Interop.CommonSettings.ExistParameterAction == ExistParameterAction.UpdateFormula &&
                     !string.IsNullOrEmpty(parameter.Value.Formula)) ||
                    (Interop.CommonSettings.ExistParameterAction == ExistParameterAction.SetValue &&
                     !string.IsNullOrEmpty(parameter.Value.Value)) ||
                    Interop.CommonSettings.ExistParameterAction == ExistParameterAction.UpdateFormulaOrSetValue)
                {
                    // Exist is true here, so SetFamilyParameterValue checks the setting again
                    // before writing a value.
                    return new CreatedFamilyParameterInfo(
                        family.Name,
                        parameterInFamily.FamilyParameter,
                        true,
                        parameter.Value);
                }

                // The parameter exists but the setting rejects it, so an info entry is logged and
                // the method ends with null.
                resultService.Add(
                    $"{Language.GetItem("t2")} {family}. {Language.GetItem("msg10")}",
                    parameter.Name,
                    ModPlusAPI.Enums.ResultItemType.Info);
            }
            else
            {
                // On failure, whether TryCreateParameter gave an error text decides which of the
                // two error messages is logged.
                if (familyManagerService.TryCreateParameter(parameter, out var parameterFamily, out var error))
                {
                    resultService.Add(
                        $"{Language.GetItem("t2")} {family}. {Language.GetItem("t38")}",
                        parameter.Name,
                        ModPlusAPI.Enums.ResultItemType.Success);
                    return new CreatedFamilyParameterInfo(
                        family.Name,
                        parameterFamily,
                        false,
                        parameter.Value);
                }

                if (string.IsNullOrEmpty(error))
                    resultService.Add(
                        $"{Language.GetItem("t2")} {family}. {Language.GetItem("msg12")}",
                        parameter.Name,
                        ModPlusAPI.Enums.ResultItemType.Error);
                else
                    resultService.Add(
                        $"{Language.GetItem("t2")} {family}. {Language.GetItem("msg12")}. {Language.GetCommonItem("error")}: {error}",
                        parameter.Name,
                        ModPlusAPI.Enums.ResultItemType.Error);
            }

            // Null tells callers to skip the value and formula steps for this parameter in this
            // family.
            return null;
        }

        /// <summary>
        /// Sets a value to parameter.
        /// </summary>
        /// <param name="info"><see cref="CreatedFamilyParameterInfo"/>.</param>
        /// <param name="familyManagerService"><see cref="Services.FamilyManagerService"/>.</param>
        /// <param name="resultService"><see cref="ResultService"/>.</param>
        public void SetFamilyParameterValue(
            CreatedFamilyParameterInfo info,
            FamilyManagerService familyManagerService,
            ResultService resultService)
        {
            // For a parameter that already existed, values are written only under SetValue or
            // UpdateFormulaOrSetValue. Newly created ones (Exist false) skip this check.
            if (info.Exist &&
                (Interop.CommonSettings.ExistParameterAction != ExistParameterAction.SetValue &&
                 Interop.CommonSettings.ExistParameterAction != ExistParameterAction.UpdateFormulaOrSetValue))
                return;
            // A value is written only when one is given and no formula is. For example, Value
            // "100" with an empty Formula is written, but Value "100" with Formula "a*2" is
            // skipped, because the formula step handles that parameter.
            if (string.IsNullOrEmpty(info.Value.Value) || !string.IsNullOrEmpty(info.Value.Formula))
                return;
            // Exceptions from writing the value into the family types are logged as errors and not
            // rethrown, so the caller continues with the next item.
            try
            {
                familyManagerService.SetParameterValueInAllTypes(info.FamilyParameter, info.Value.Value);
                resultService.Add(
                    Language.GetItem("t2") + " " + info.FamilyName + ". " + Language.GetItem("msg13"),
                    info.Name,
                    ModPlusAPI.Enums.ResultItemType.Success);
            }
            catch (Exception exception)
            {
                resultService.Add(
                    Language.GetItem("t2") + " " + info.FamilyName + ". " + Language.GetItem("msg14") + ". " +
                    Language.GetCommonItem("error") + ": " + exception.Message,
                    info.Name,
                    ModPlusAPI.Enums.ResultItemType.Error);
            }
        }

        /// <summary>
        /// Sets a formula to parameter.
        /// </summary>
        /// <param name="info"><see cref="CreatedFamilyParameterInfo"/>.</param>
        /// <param name="familyManagerService"><see cref="Services.FamilyManagerService"/>.</param>
        /// <param name="resultService"><see cref="ResultService"/>.</param>
        public void SetFamilyParameterFormula(
            CreatedFamilyParameterInfo info,
            FamilyManagerService familyManagerService,
            ResultService resultService)
        {
            // Only the formula is checked here, not Exist or ExistParameterAction. An empty
            // formula returns without logging anything.
            if (string.IsNullOrEmpty(info.Value.Formula))
                return;
            // Success and failure are each logged, and the failure entry includes the error text
            // from TrySetFormula.
            if (familyManagerService.TrySetFormula(info.FamilyParameter, info.Value.Formula, out var error))
            {
                resultService.Add(
                    Language.GetItem("t2") + " " + info.FamilyName + ". " + Language.GetItem("msg15"),
                    info.Name,
                    ModPlusAPI.Enums.ResultItemType.Success);
            }
            else
            {
                resultService.Add(
                    Language.GetItem("t2") + " " + info.FamilyName + ". " + Language.GetItem("msg16") + ". " +
                    Language.GetCommonItem("error") + ": " + error,
                    info.Name,
                    ModPlusAPI.Enums.ResultItemType.Error);
            }
        }

        /// <summary>
        /// Creates external definition in temporary spf.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="toolTip">Parameter tooltip.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="guid">Parameter GUID, if needed.</param>
        /// <returns>External definition.</returns>
        public Definition CreateExternalDefinition(string name, string toolTip, ForgeTypeId dataType, Guid? guid = null)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // The current shared parameter file path is saved so the finally block can put it back
            // even if creation throws.
            var originalSpfPath = doc.Application.SharedParametersFilename;
            try
            {
                // OpenSharedParameterFile below opens the file named by SharedParametersFilename
                // as CreateTemporarySpf leaves it.
                SpfUtils.CreateTemporarySpf(doc);
                var definitionGroup = doc.Application.OpenSharedParameterFile().Groups.Create("New parameters");
                // The definition is created as visible; the description is set only when a tooltip
                // is given.
                var definitionToCreate = new ExternalDefinitionCreationOptions(name, dataType)
                {
                    Visible = true
                };
                if (!string.IsNullOrEmpty(toolTip))
                    definitionToCreate.Description = toolTip;
                // Only a supplied GUID overrides the value the creation options already carry.
                if (guid.HasValue)
                    definitionToCreate.GUID = guid.Value;

                // The definition is returned before finally runs, so the path is restored after it
                // is created but before the caller binds it.
                return definitionGroup.Definitions.Create(definitionToCreate);
            }
            finally
            {
                doc.Application.SharedParametersFilename = originalSpfPath;
            }
        }

        /// <summary>
        /// Creates external parameter definition without spf file. If spf file is not selected.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="guid">Parameter GUID, if needed.</param>
        /// <returns>External definition.</returns>
        public Definition CreateExternalDefinitionWithoutSpf(string name, ForgeTypeId dataType, Guid? guid = null)
        {
            // Unlike CreateExternalDefinition, the shared file path is neither switched nor
            // restored, so the group goes into whichever file is currently set. No description is
            // written.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var definitionGroup = doc.Application.OpenSharedParameterFile().Groups.Create("New parameters");
            var definitionToCreate = new ExternalDefinitionCreationOptions(name, dataType)
            {
                Visible = true
            };

            // Only a supplied GUID overrides the value the creation options already carry.
            if (guid.HasValue)
                definitionToCreate.GUID = guid.Value;

            return definitionGroup.Definitions.Create(definitionToCreate);
        }
        
        /// <summary>
        /// Invokes any action in temporary spf.
        /// </summary>
        /// <param name="action">Action.</param>
        public void InvokeWithTemporarySpf(Action action)
        {
            // Same save-and-restore pattern as CreateExternalDefinition, wrapped around arbitrary
            // code. Any exception from the action propagates after the path is restored.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var originalSpfPath = doc.Application.SharedParametersFilename;
            try
            {
                SpfUtils.CreateTemporarySpf(doc);
                action.Invoke();
            }
            finally
            {
                doc.Application.SharedParametersFilename = originalSpfPath;
            }
        }

        private Definition CreateProjectParameter(CreateProjectParameter parameter, Document doc)
        {
            // One category set serves whichever binding kind is chosen.
            var categorySet = this.GetCategorySet(parameter);
            var binding = parameter.IsCreateForInstance
                ? (Binding) new InstanceBinding(categorySet)
                : new TypeBinding(categorySet);
            // Shared parameters reuse the definition the caller supplied; others get one built
            // through the temporary shared file. Both then go through the same Insert.
            var definition = parameter.IsShared
                ? parameter.ExternalDefinition
                : this.CreateExternalDefinition(parameter);
            var bindings = doc.ParameterBindings;
            // A false result is turned into an exception, so the caller's uncommitted transaction
            // is disposed without being committed.
            var success = bindings.Insert(definition, binding, parameter.Group.ParameterGroup);
            if (!success)
                throw new Exception(Language.GetItem("err4"));
            // Runs after Insert because SetAllowVaryBetweenGroups finds the definition by name
            // among the document's bindings.
            if (parameter.AllowVaryBetweenGroupsIsEnable && parameter.AllowVaryBetweenGroups)
                this.SetAllowVaryBetweenGroups(parameter.Name);
            // Returned so SetDefaultValue can look the parameter up on each element.
            return definition;
        }

        /// <summary>
        /// The description doubles as the tooltip, and no GUID is passed, so the creation options
        /// keep their own.
        /// </summary>
        private Definition CreateExternalDefinition(CreateProjectParameter parameter)
        {
            return this.CreateExternalDefinition(
                parameter.Name,
                parameter.Description,
                parameter.DataType.DataType);
        }

        private void SetDefaultValue(Definition definition, CreateProjectParameter parameter, Document doc)
        {
            // Targets the same categories the parameter was just bound to.
            var categoryFilter = new ElementMulticategoryFilter(
                parameter.Categories.Select(c => c.SourceBuiltInCategory).ToList());
            FilteredElementCollector elements;
            // Instance parameters live on placed elements and type parameters on element types, so
            // the collector follows the binding kind.
            if (parameter.IsCreateForInstance)
            {
                elements = new FilteredElementCollector(doc)
                    .WherePasses(categoryFilter)
                    .WhereElementIsNotElementType();
            }
            else
            {
                elements = new FilteredElementCollector(doc)
                    .WherePasses(categoryFilter)
                    .WhereElementIsElementType();
            }

            foreach (var element in elements)
            {
                var parameterInModel = element.get_Parameter(definition);
                // Elements without the parameter, or where it is read-only, are skipped silently.
                if (parameterInModel == null || parameterInModel.IsReadOnly)
                {
                    // Ignored
                }
                else
                    parameterInModel.SetParameterValueFromString(parameter.DefaultValue);
            }
        }

        private bool UpdateProjectParameter(CreateProjectParameter parameter, Document doc)
        {
            // ExistInModelId must refer to a ParameterElement, otherwise the cast throws.
            var definitionElement = (ParameterElement) doc.GetElement(parameter.ExistInModelId);
            var internalDefinition = definitionElement.GetDefinition();
            var bindings = doc.ParameterBindings;
            // A missing binding for the definition raises the err5 exception.
            var existBinding = (ElementBinding) bindings[internalDefinition];
            if (existBinding == null)
                throw new Exception(Language.GetItem("err5"));
            var isTypeBinding = existBinding is TypeBinding;
            // These ids are taken before new categories are added below. Values are therefore
            // saved only from elements of the old categories, which are the only ones that can
            // already hold values.
            var existCategoriesIds = existBinding
                .Categories
                .OfType<Category>()
                .Select(c => c.Id)
                .ToList();
            // This is the binding's own category set. Inserting into it changes the set that is
            // later passed to the new binding.
            var existCategorySet = existBinding.Categories;
            var categoriesToAdd = parameter.Categories.Select(GetAsCategory).ToList();
            var mustReInsert = false;
            // Categories are only added, never removed. For example, a binding with Walls and a
            // request for Walls and Doors inserts Doors and sets mustReInsert, while a request for
            // Walls alone adds nothing.
            foreach (var category in categoriesToAdd)
            {
                if (!existCategorySet.Contains(category))
                {
                    mustReInsert = true;
                    existCategorySet.Insert(category);
                }
            }

            // A difference in the vary-between-groups flag counts only when that option is
            // enabled.
            if (parameter.AllowVaryBetweenGroupsIsEnable &&
                internalDefinition.VariesAcrossGroups != parameter.AllowVaryBetweenGroups)
            {
                mustReInsert = true;
            }

            // A change of parameter group also requires re-inserting the binding.
            if (!parameter.IsSameGroup(internalDefinition))
            {
                mustReInsert = true;
            }

            // When nothing changed, the method returns false and the document is not touched,
            // which the caller reports as UpdateSkipped.
            if (mustReInsert)
            {
                var categoryFilter = new ElementMulticategoryFilter(existCategoriesIds);
                FilteredElementCollector elements;
                if (isTypeBinding)
                {
                    elements = new FilteredElementCollector(doc)
                        .WherePasses(categoryFilter)
                        .WhereElementIsElementType();
                }
                else
                {
                    elements = new FilteredElementCollector(doc)
                        .WherePasses(categoryFilter)
                        .WhereElementIsNotElementType();
                }

                // Values are saved before ReInsert so they can be written back afterwards.
                // Elements where the parameter is missing, read-only, has no value or returns a
                // null value are left out.
                var oldValues = elements
                    .Select(
                        element =>
                        {
                            var p = element.get_Parameter(internalDefinition);
                            if (p == null || p.IsReadOnly || !p.HasValue)
                                return null;
                            return new
                            {
                                Element = element,
                                Value = p.GetParameterValue()
                            };
                        })
                    .Where(pair => pair?.Value != null)
                    .ToArray();
                // The binding kind stays the same; only its categories and group can change.
                Binding newBinding;
                if (!isTypeBinding)
                    newBinding = new InstanceBinding(existCategorySet);
                else
                    newBinding = new TypeBinding(existCategorySet);
                var success = bindings.ReInsert(internalDefinition, newBinding, parameter.Group.ParameterGroup);
                if (!success)
                    throw new Exception(Language.GetItem("err6"));
                // Applied whenever the option is enabled, even if the flag is already equal.
                if (parameter.AllowVaryBetweenGroupsIsEnable)
                    internalDefinition.SetAllowVaryBetweenGroups(doc, parameter.AllowVaryBetweenGroups);
                // Each saved value is written back, and elements where the parameter is no longer
                // found are skipped.
                foreach (var pair in oldValues)
                {
                    var p = pair.Element.get_Parameter(internalDefinition);
                    if (p != null)
                        p.SetParameterValue(pair.Value);
                }

                return true;
            }

            return false;
        }

        private CategorySet GetCategorySet(CreateProjectParameter parameter)
        {
            // Each requested category is converted through GetAsCategory and inserted into a new
            // set.
            CategorySet categorySet = new CategorySet();
            foreach (var category in parameter.Categories)
            {
                categorySet.Insert(GetAsCategory(category));
            }

            return categorySet;
        }

        private Category GetAsCategory(RevitBuiltInCategory category)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // For this one numeric category value, the category comes from the first element type
            // in the document rather than Category.GetCategory. If no such element type exists,
            // the result is null.
            if ((int) category.SourceBuiltInCategory == -2000123)
            {
                var rareFilter = new LogicalAndFilter(
                    new ElementCategoryFilter(category.SourceBuiltInCategory),
                    new ElementIsElementTypeFilter());
                var element = new FilteredElementCollector(doc)
                    .WherePasses(rareFilter).FirstElement();
                return element?.Category;
            }

            // All other categories are resolved directly from the built-in category of the active
            // document.
            return Category.GetCategory(doc, category.SourceBuiltInCategory);
        }

        /// <summary>
        /// Walks every binding in the active document and sets the flag to true on each internal
        /// definition with this name. Exceptions from setting it are swallowed, and the flag is
        /// only ever set to true here.
        /// </summary>
        private void SetAllowVaryBetweenGroups(string parameterName)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var it = doc.ParameterBindings.ForwardIterator();
            it.Reset();
            while (it.MoveNext())
            {
                if (!(it.Key is Definition element))
                    continue;
                if (parameterName != element.Name)
                    continue;
                if (!(element is InternalDefinition definition))
                    continue;
                try
                {
                    definition.SetAllowVaryBetweenGroups(doc, true);
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
