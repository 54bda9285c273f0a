/*
 * Presents a shared parameter file as a list of checkable groups, built lazily on the first read
 * of Groups. The list holds each file group in ordinal name order, with a synthetic group at index
 * 0 that holds the same SpfDefinition instances across all groups, sorted by name. The counts skip
 * that synthetic group so no definition is counted twice. Lookups scan the groups in list order
 * and return the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;

namespace dalnoRex.Models.ParameterModels
{
    public class SpfFile : ObservableObject
    {
        /// <summary>
        /// Deferring the build means definitions are read from the file only once, on first access
        /// to Groups.
        /// </summary>
        private readonly Lazy<List<SpfGroup>> _groups;

        public SpfFile(DefinitionFile definitionFile)
        {
            Filename = definitionFile.Filename;
            _groups = new Lazy<List<SpfGroup>>(() =>
            {
                var groups = new List<SpfGroup>();
                foreach (var definitionGroup in definitionFile.Groups.OrderBy(g => g.Name, new OrdinalStringComparer()))
                {
                    var spfGroup = new SpfGroup(definitionGroup);
                    // Only real groups are subscribed here. Checking in the synthetic group still
                    // updates the count, because each definition change reaches its real group's
                    // handler, which raises this event.
                    spfGroup.DefinitionIsCheckedChanged += (_, _) => OnPropertyChanged(nameof(SelectedDefinitionsCount));
                    groups.Add(spfGroup);
                }

                // Built from a name only, so IsRealGroup is false and the counts below exclude it.
                SpfGroup allParameters = new SpfGroup(Language.GetItem("t200"));
                var definitions = groups.SelectMany(spfGroup => spfGroup.Definitions);
                foreach (var spfDefinition in definitions.OrderBy(d => d.Name, new OrdinalStringComparer()))
                {
                    allParameters.Definitions.Add(spfDefinition);
                }

                // Index 0 makes the synthetic group first in the list and first in lookup scans.
                groups.Insert(0, allParameters);
                return groups;
            });
        }

        public string Filename { get; }

        public List<SpfGroup> Groups => _groups.Value;

        // Количество параметров
        public int DefinitionsCount => Groups.Where(g => g.IsRealGroup).Select(g => g.Definitions.Count).Sum();

        public int SelectedDefinitionsCount => Groups.Where(g => g.IsRealGroup).Select(g => g.Definitions.Count(d => d.IsChecked)).Sum();

        public SpfDefinition GetDefinition(Guid guid)
        {
            foreach (var g in Groups)
            {
                foreach (var def in g.Definitions)
                {
                    // The synthetic group is scanned first, so a match comes from it. It is the
                    // same instance that sits in its real group.
                    if (def.ExternalDefinition.GUID == guid)
                        return def;
                }
            }

            return null;
        }

        public SpfDefinition GetDefinition(string parameterName, Guid parameterGuid)
        {
            foreach (var g in Groups)
            {
                foreach (var def in g.Definitions)
                {
                    // Returns the first definition matching either the GUID or the name. An
                    // earlier definition with the same name but another GUID wins over a later one
                    // whose GUID matches.
                    if (def.ExternalDefinition.GUID == parameterGuid || def.ExternalDefinition.Name == parameterName)
                        return def;
                }
            }

            return null;
        }
    }
}
