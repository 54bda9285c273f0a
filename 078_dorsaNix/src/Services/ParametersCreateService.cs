/*
 * Creates shared parameters bound to rooms without touching the user's shared parameter file. The
 * public overload opens a transaction, and the private wrapper points the application at a
 * temporary shared parameter file, builds a definition group and a rooms-only instance binding,
 * runs the callback, then restores the original file path. Parameters whose GUID already exists in
 * the document are deleted and re-created from the given ParameterInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using dorsaNix.Models;
using dorsaNix.Utils;
using ModPlusAPI;

namespace dorsaNix.Services
{
    /// <summary>
    /// Service for create shared parameters
    /// </summary>
    public static class ParametersCreateService
    {
        private static void CreateParameters(Action<DefinitionGroup, InstanceBinding> createAction)
        {
            // The current path is saved first so the finally block can put it back, even when
            // creating definitions throws.
            var sharedParametersFilename = RevitInterop.Document.Application.SharedParametersFilename;
            try
            {
                // temp SP file
                string tempFilePath = Path.Combine(
                    Path.GetTempPath(),
                    Path.GetFileNameWithoutExtension(Path.GetTempFileName()) + ".txt");
                // The file holds only a comment line, so the definition group starts empty and no
                // definitions from the user's file are mixed in.
                File.WriteAllText(tempFilePath, "# This is a Revit shared parameter file.");
                RevitInterop.Document.Application.SharedParametersFilename = tempFilePath;

                var defGroups = RevitInterop.Document.Application.OpenSharedParameterFile().Groups;
                var definitionGroup = defGroups.Create("ZenleVik");

                // The category set holds only Rooms, so each parameter created through this
                // service becomes an instance parameter of rooms.
                var cs = new CategorySet();
                cs.Insert(Category.GetCategory(RevitInterop.Document, BuiltInCategory.OST_Rooms));
                var instanceBinding = new InstanceBinding(cs);

                // The callback runs while the temporary file is current, so the definitions it
                // creates are written there.
                createAction(definitionGroup, instanceBinding);
            }
            finally
            {
                RevitInterop.Document.Application.SharedParametersFilename = sharedParametersFilename;
            }
        }

        /// <summary>
        /// Create parameters from list
        /// </summary>
        /// <param name="parameters">Parameters list</param>
        public static void CreateParameters(IEnumerable<ParameterInfo> parameters)
        {
            CreateParameters(DoCreate);
            return;
            // Declared after the return as a local function: it wraps the creation in one
            // transaction. If anything throws before Commit, disposing the uncommitted transaction
            // rolls back all changes, including deletions.
            void DoCreate(DefinitionGroup definitionGroup, InstanceBinding instanceBinding)
            {
                using (var t = new Transaction(
                           RevitInterop.Document,
                           $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h36")}"))
                {
                    t.Start();

                    CreateParameters(parameters, definitionGroup, instanceBinding);

                    t.Commit();
                }
            }
        }

        private static void CreateParameters(
            IEnumerable<ParameterInfo> parameters,
            DefinitionGroup definitionGroup,
            InstanceBinding instanceBinding)
        {
            // Takes a snapshot of the GUIDs already in the document. Each GUID created below is
            // added to it, so a later entry with the same GUID takes the delete branch again.
            List<Guid> createdParameters = ElementSelectorService.GetGuidsOfExistSharedParameters().ToList();

            foreach (var parameter in parameters)
            {
                if (createdParameters.Contains(parameter.Guid))
                {
                    var sharedParameterEl = ElementSelectorService.GetExistSharedParameters()
                        .FirstOrDefault(p => p.GuidValue == parameter.Guid);
                    // If the GUID is listed but no element matches it, the entry is skipped
                    // entirely and nothing is created for it.
                    if (sharedParameterEl == null)
                        continue;
                    
                    // The existing parameter element is deleted so the definition can be
                    // re-created with the current name, type and flags.
                    sharedParameterEl.Document.Delete(sharedParameterEl.Id);
                }

                // The fixed GUID makes the new parameter match the one that was deleted and the
                // ones later lookups search for.
                var options =
                    new ExternalDefinitionCreationOptions(parameter.Name, parameter.ParameterType)
                    {
                        GUID = parameter.Guid,
                        UserModifiable = parameter.UserModifiable,
                        Description = parameter.Description,
                        Visible = parameter.Visible
                    };
                using (options)
                {
                    Definition definition = definitionGroup.Definitions.Create(options);
                    // Binding is what adds the parameter to the document; the definition alone
                    // only lives in the temporary file.
                    RevitInterop.Document.ParameterBindings.Insert(definition, instanceBinding, parameter.ParameterGroup);
                    createdParameters.Add(parameter.Guid);

                    // Runs after Insert because SetAllowVaryBetweenGroups finds the parameter
                    // through the document's binding map.
                    if (parameter.SetAllowableBetweenGroups)
                    {
                        SetAllowVaryBetweenGroups(parameter.Name);
                    }
                }
            }
        }

        private static void SetAllowVaryBetweenGroups(string parameterName)
        {
            // Walks every binding and matches by name only, so each bound definition with that
            // name is changed.
            var bindingMap = RevitInterop.Document.ParameterBindings;
            var iterator = bindingMap.ForwardIterator();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                Definition definition = iterator.Key;

                if (parameterName != definition.Name)
                    continue;

                // для общих параметров нельзя изменить свойство позволять настраивать между семействами
                if (definition is not InternalDefinition internalDefinition)
                    continue;

                // A failure for one definition is swallowed, so it stops neither the loop nor the
                // creation of the remaining parameters.
                try
                {
                    internalDefinition.SetAllowVaryBetweenGroups(RevitInterop.Document, true);
                }
                catch
                {
                    // ignore
                }
            }
        }
    }
}
